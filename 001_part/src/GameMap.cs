/*
 * Runs one game map held as a grid of cells indexed [x, y] and drives what happens as the player
 * moves, presses keys or stands on a cell. A key press reaches action, which runs key handlers and
 * then calls footing; footing gates repeats per direction and calls walk, which shifts the pending
 * offset in SaveState and calls matter. matter checks the target cell, plays positional sounds,
 * speaks labels, runs cell and range events, then either commits the move (walkable cell) or plays
 * a bump sound. The move is committed through SaveState's x/y and xOffset/yOffset, and the getters
 * combine map, range and cell values, the cell winning last.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace 流光游戏编辑器
{
    [Serializable]
    public class GameMap : every<GameMap>
    {
        public bool Sw;
        public string bgm = "";
        /// <summary>
        /// Map-wide ambient loop; getBjy and matter fall back to it when neither a range nor the
        /// current cell sets one.
        /// </summary>
        public string bjy = "";
        public string[] qt_waying = new string[] { ""};
        public string bump = "";
        public string foot = "";
        /// <summary>
        /// x and y hold the largest valid indexes of path, not its lengths: birth increments the
        /// given size and allocates one more, and matter rejects offsets above them. A nonzero
        /// speed replaces the configured step delay in setSpeed.
        /// </summary>
        public int x = 0, y = 0, speed;
        /// <summary>
        /// Cell grid indexed [x, y]; y grows upward in walk, so the 上 direction adds 1 to y.
        /// </summary>
        public map_obj[,] path;
        public bool ac = true;
        /// <summary>
        /// Ranges laid over the map; whetering visits those covering a coordinate or fires a named
        /// event on all of them.
        /// </summary>
        internal List<mapRange> mr = new List<mapRange>();
        /// <summary>
        /// Text that mvr passes through GameScripts.replace and parses; "0" or empty defers to the
        /// game-wide value.
        /// </summary>
        public string mapVoiceRange = "0";
        /// <summary>
        /// Positional sound markers; each one loops its voice on its own clock and is placed in 3D
        /// relative to the player by bfVoiceSign.
        /// </summary>
        public List<Position> voice_sign = new List<Position>();
        public GameMap()
        {
        }
        /// <summary>
        /// Unlike birth, this constructor leaves path unallocated, so loop and matter need birth or
        /// a loaded grid before use.
        /// </summary>
        public GameMap(string label, string name, int x, int y)
        {
            this.label = label;
            this.name = name;
            this.x = x;
            this.y = y;
        }
        // 遍历
        public void loop(int x, int xx, int y, int yy, Action<map_obj> ways)
        {
            // Both bounds are inclusive, and missing cells are created and stored in path before
            // the callback, so ways never receives null here.
            for (int a = x; a <= xx; a++)
            {
                for (int b = y; b <= yy; b++)
                {
                    if (path[a, b] == null)
                    {
                        path[a, b] = new map_obj();
                    }
                    ways(path[a, b]);
                }
            }
        }
        // 遍历
        public void loop(int x, int xx, int y, int yy, Action<map_obj, int, int> ways)
        {
            for (int a = x; a <= xx; a++)
            {
                for (int b = y; b <= yy; b++)
                {
                    // This overload passes cells as they are, possibly null, along with their
                    // coordinates, and creates nothing.
                    ways(path[a, b], a, b);
                }
            }
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        public void birth(string label, string name, string brief, string foot, string bgm, string bjy, int x, int y)
        {
            this.label = label;
            this.name = name;
            // The requested size is raised by one and the array by one more: birth(..., 10, 10)
            // stores x = y = 11 and allocates a 12 by 12 grid with indexes 0 to 11.
            x++;
            y++;
            this.x = x;
            this.y = y;
            path = new map_obj[x + 1, y + 1];
            this.foot = foot;
            this.bgm = bgm;
            this.bjy = bjy;
            this.brief = brief;
            // Every cell is filled so later code can read path without null checks on a freshly
            // built map.
            for (int a = 0; a <= x; a++)
            {
                for (int b = 0; b <= y; b++)
                {
                    path[a, b] = new map_obj();
                }
            }
        }
        // 坐标声标初始化
        public void bfVoiceSign(map_obj place = null)
        {
            // With no place given, the player's current cell is used; when there is none yet, no
            // marker is touched.
            if (place == null)
            {
                place = GameScripts.SaveState.place;
                if (place == null)
                {
                    return;
                }
            }
            if (voice_sign == null)
            {
                return;
            }
            foreach (Position xy in voice_sign)
            {
                if (!string.IsNullOrEmpty(xy.voice))
                {
                    setVoiceSign(xy);
                    // func_tf makes the clock start only once per marker; being non-serialized, it
                    // is false again after a load, and sign_clear_bf resets it too.
                    if (!xy.func_tf)
                    {
                        xy.setClockSign();
                        xy.func_tf = true;
                    }
                    // Each call repositions the marker's player relative to the listener cell,
                    // using the map's voice range from mvr.
                    xy.player.z3d(place.x, place.y, xy.x, xy.y, mvr());
                }
            }
        }
        /// <summary>
        /// Stops every marker clock and clears func_tf, so the next bfVoiceSign call builds and
        /// starts the clocks again.
        /// </summary>
        public void sign_clear_bf()
        {
            if (voice_sign != null)
            {

                foreach (Position xy in voice_sign)
                {
                    // tm is set only in setClockSign; a marker never started has none to stop.
                    xy.tm?.stop();
                    xy.func_tf = false;
                }
            }
        }
        public void setVoiceSign(Position pl)
        {
            // A player whose playback has finished is freed before the marker is repositioned.
            if (pl.player.finish())
            {
                pl.player.free();
            }
        }
        /// <summary>
        /// 坐标声标
        /// </summary>

        public void voices(map_obj place = null)
        {
            if (place == null)
            {
                place = GameScripts.SaveState.place;
                if (place == null)
                {
                    return;
                }
            }
            // Only cells within 20 steps in each axis are considered; each bound is passed through
            // number.limit against 0 and the map's largest index before the scan.
            int xU = place.x - 20, x = place.x + 20, yU = place.y - 20, y = place.y + 20;
            xU = number.limit(xU, 0, this.x);
            yU = number.limit(yU, 0, this.y);
            x = number.limit(x, 0, this.x);
            y = number.limit(y, 0, this.y);
            total.loop(xU, x, yU, y, path, (x1, y1, pl) =>
            {
                if (pl != null && pl.voice != null && pl.voice != "")
                {
                    // The dictionary key joins the sound name with the cell coordinates, so the
                    // same sound on two cells, such as rain.ogg at 3,4 and 5,4, gets separate
                    // entries in GameScripts.voice3d.
                    string code = $"{pl.voice}{x1},{y1}";
                    total.dict(GameScripts.voice3d, code, (tk) =>
                    {
                        // tf marks an entry whose loop file is already loaded, so bx runs once per
                        // key while z3d runs on every call to follow the player.
                        if (!tk.tf)
                        {
                            tk.bx(GameScripts.prefixs() + "loop\\" + pl.voice);
                            tk.tf = true;
                        }
                        tk.z3d(place.x, place.y, x1, y1, mvr());
                    });
                }
            });
        }
        /// <summary>
        /// 地图声音范围
        /// </summary>
        /// <returns></returns>
        public double mvr(GameMap mo = null)
        {
            if (mo == null)
            {
                mo = this;
            }
            // The map's own range wins when it parses to nonzero, otherwise the game's value is
            // used, and 2 when both are zero: game "5" with map "0" gives 5, map "3" gives 3, both
            // empty gives 2.
            string gameText = GameScripts.Game.mapVoiceRange;
            string mapText = mo.mapVoiceRange;
            if (string.IsNullOrEmpty(mapText))
            {
                mapText = "0";
            }
            if (string.IsNullOrEmpty(gameText))
            {
                gameText = "0";
            }
            gameText = GameScripts.replace(gameText);
            double gameValue = number.parse(gameText);
            mapText = GameScripts.replace(mapText);
            double mapValue = number.parse(mapText);
            double n = gameValue;
            if (mapValue != 0)
            {
                n = mapValue;
            }
            if (n == 0)
            {
                n = 2;
            }
            return n;
        }
        /// <summary>
        /// 地图标识
        /// </summary>
        /// <param name="cl"></param>
        internal void whetering(string cl)
        {
            // A null range list is replaced with an empty one, so the loop simply runs nothing.
            if (mr == null)
            {
                mr = new List<mapRange>();
            }
            foreach (mapRange mapRange in mr)
            {
                mapRange.RunEvent(cl);
            }
        }
        /// <summary>
        /// 地图标识
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="waying"></param>
        /// <param name="mr"></param>
        internal void whetering(int x, int y, Action<mapRange> waying, List<mapRange> mr = null)
        {
            if (mr == null)
            {
                // Without an explicit list, the ranges come from the map currently in SaveState
                // rather than from this instance.
                mr = GameScripts.SaveState.map.mr;
            }
            if (mr == null)
            {
                mr = new List<mapRange>();
            }
            foreach (mapRange mapRange in mr)
            {
                mapRange.VisitAt(x, y, waying);
            }
        }
        /// <summary>
        /// 地图标识
        /// </summary>
        internal void whetering(Action<mapRange> waying)
        {
            // Uses the pending offset, which during matter is the target cell of the move.
            whetering(GameScripts.SaveState.xOffset, GameScripts.SaveState.yOffset, waying, null);
        }
        // 地标转化同一性
        public void ttsLabel(string label1)
        {
            // Speaks a label only when it differs from the last one spoken, then stores it so
            // repeated steps inside one area stay silent.
            if (label1 == GameScripts.SaveState.label)
            {

            }
            else
            {
                GameScripts.SpeakText(label1);
                GameScripts.SaveState.label = label1;
            }
        }

        /// <summary>
        /// 获取地图简介
        /// </summary>
        /// <returns></returns>
        public string getBrief()
        {
            saves sv = GameScripts.SaveState;
            string brief = this.brief;
            if (sv.place == null)
            {
                return brief;
            }
            // Precedence runs from map brief to range brief to cell brief; with several covering
            // ranges, the last one visited that has a brief wins.
            whetering(obj =>
            {
                if (!string.IsNullOrEmpty(obj.brief))
                {
                    brief = obj.brief;
                }
            });
            if (sv.place.brief != "")
            {
                brief = sv.place.brief;
            }
            return brief;
        }
        /// <summary>
        /// 获取地图标签
        /// </summary>
        /// <returns></returns>
        public string getLabel()
        {
            saves sv = GameScripts.SaveState;
            // Reads sv.place without a null check, so this needs a current cell; an empty cell
            // label falls back to the last named range covering the pending offset.
            string label = sv.place.label;
            if (string.IsNullOrEmpty(label))
            {
                whetering(obj =>
                {
                    if (!string.IsNullOrEmpty(obj.name))
                    {
                        label = obj.name;
                    }
                });
            }
            return label;
        }
        /// <summary>
        /// 获取地图背景音乐
        /// </summary>
        /// <returns></returns>
        public string getBgm()
        {
            saves sv = GameScripts.SaveState;
            string bgm = this.bgm;
            // Each covering range overwrites bgm unconditionally, so a range with no music also
            // replaces the map's value; a cell bgm other than "" wins last.
            whetering(obj =>
            {
                bgm = obj.bgm;
            });
            if (sv.place.bgm != "")
            {
                bgm = sv.place.bgm;
            }
            return bgm;
        }
        /// <summary>
        /// 获取地图背景音
        /// </summary>
        /// <returns></returns>
        public string getBjy()
        {
            saves sv = GameScripts.SaveState;
            string bjy = this.bjy;
            // Same precedence as getBgm, reading each range's AmbientSound.
            whetering(obj =>
            {
                bjy = obj.AmbientSound;
            });
            if (sv.place.bjy != "")
            {
                bjy = sv.place.bjy;
            }
            return bjy;
        }
        public string getFoot(string path)
        {
            // Returns the name unchanged when a file of that name exists in the foot sound folder,
            // otherwise lets get_Voice resolve it under the "foot" category.
            if (System.IO.File.Exists(GameScripts.prefixs() + "sound\\foot\\" + path))
            {
                return path;
            }
            else
            {
                return get_Voice("foot", path);
            }
        }
        /// <summary>
        /// 地图事物
        /// </summary>
        public async void matter(bool foot = true)
        {
            saves sv = GameScripts.SaveState;
            // A target outside 0..x or 0..y cancels the move: the offset is reset to the committed
            // position and nothing plays or runs.
            if (sv.xOffset > x || sv.xOffset < 0 || sv.yOffset > y || sv.yOffset < 0)
            {
                sv.xOffset = sv.x;
                sv.yOffset = sv.y;
                return;
            }
            // The target cell becomes the current place before any sound or event, because voices,
            // bfVoiceSign and the getters all read sv.place.
            sv.place = path[sv.xOffset, sv.yOffset];
            if (sv.place == null)
            {
                // A missing cell is replaced by a fresh default one, which is walkable; it is not
                // written back into path.
                sv.place = new map_obj();
            }
            sv.place.x = sv.xOffset;
            sv.place.y = sv.yOffset;
            // 声音提示
            voices();
            // 声标提示
            bfVoiceSign();
            // removeLabel and range record what the range pass below saw: range stays true only
            // when no named range covers the target.
            bool removeLabel = true;
            bool range = true;
            if (sv.map_range == null)
            {
                sv.map_range = new bool[2];
            }
            // For each named range covering the target: on an unlabelled walkable cell the range
            // name is spoken once through ttsLabel, falling back to the map name; otherwise the
            // cell's own label is spoken.
            whetering((t) =>
            {
                if (string.IsNullOrEmpty(t.name))
                {
                    return;
                }
                sv.map_range[1] = true;
                range = false;
                if (string.IsNullOrEmpty(sv.place.label) && sv.place.hinder)
                {
                    removeLabel = false;
                    if (t.name != sv.place.label)
                    {
                        string label1 = StringUtil.no_default(t.name, name);
                        ttsLabel(label1);
                    }
                }
                else
                {
                    GameScripts.SpeakText(sv.place.label);
                }
            });
            if (range)
            {
                sv.map_range[1] = false;
            }
            // Outside any named range, the cell label is spoken; an unnamed, unlabelled walkable
            // cell then announces the map name, which ttsLabel voices only when it differs from
            // the last label spoken.
            if (range)
            {
                GameScripts.SpeakText(sv.place.label);
                // 移除地标
                if (removeLabel && string.IsNullOrEmpty(sv.place.name) && sv.place.hinder && string.IsNullOrEmpty(sv.place.label))
                {
                    ttsLabel(name);
                }
            }
            // The cell's events are awaited before the range events and sounds that follow, so
            // they run first.
            await GameScripts.action(sv.place.Event);
            if (foot)
            {
                // The async handlers are started for each covering range but the loop does not
                // wait for them.
                whetering(async obj =>
                {
                    await GameScripts.action(obj.funcs["event"]);
                });
            }
            // A walkable cell holding items plays the browse sound of the top item, the same one
            // enter picks up.
            if (sv.place.prop.Count != 0 && sv.place.hinder)
            {
                GameScripts.PlaySound(sv.place.prop.Last().getBrowse() ?? "");
            }
            map_obj place = sv.place;
            // hinder true means walkable: bumps treats cells with hinder false as obstacles.
            if (place.hinder == true)
            {
                //背景音乐
                if (place.bgm != "")
                {
                    GameScripts.bgm(place.bgm);
                }
                else
                {
                    GameScripts.bgm(sv.map.bgm);
                }
                //背景音
                if (place.bjy != "")
                {
                    GameScripts.PlayLoopOrDefault(place.bjy);
                }
                else
                {
                    GameScripts.PlayLoopOrDefault(sv.map.bjy);
                }
                //脚步音
                if (foot)
                {
                    // Footstep precedence is cell, then any covering range with a foot sound, then
                    // the map's own foot sound.
                    if (place.foot != "")
                    {
                        GameScripts.PlayBackgroundSound("foot\\" + getFoot(place.foot), rand.sj(-0.1, 0.1, 5));
                    }
                    else
                    {
                        bool footPlay = true;
                        whetering((obj) =>
                        {
                            if (!string.IsNullOrEmpty(obj.foot))
                            {
                                GameScripts.PlayBackgroundSound("foot\\" + getFoot(obj.foot), rand.sj(-0.1, 0.1, 5));
                                footPlay = false;
                            }
                        });
                        if (footPlay)
                        {
                            GameScripts.PlayBackgroundSound("foot\\" + getFoot(sv.map.foot), rand.sj(-0.1, 0.1, 1));
                        }
                    }
                }
                // Only a walkable target is committed as the new position; a blocked one leaves
                // sv.x and sv.y unchanged.
                sv.x = sv.xOffset;
                sv.y = sv.yOffset;
            }
            else
            {
                // A blocked cell plays its own bump sound, else the map's, else foot\bound.ogg.
                if (place.bump != "")
                {
                    GameScripts.PlaySound("foot\\" + place.bump);
                }
                else if (string.IsNullOrEmpty(bump))
                {
                    GameScripts.PlaySound("foot\\bound.ogg");
                }
                else
                {
                    GameScripts.PlaySound("foot\\" + bump);
                }
            }
            //碰撞
            if (GameScripts.IniSettings.otc)
            {
                bumps();
            }
            // The pending offset is brought back to the committed position: after a walk it
            // matches the new cell, after a blocked move it undoes the step.
            sv.xOffset = sv.x;
            sv.yOffset = sv.y;
        }

        // 设置速度
        public int setSpeed()
        {
            // The save's speed text wins over the game ini, and empty text parses as 0.
            string speeds;
            if (!string.IsNullOrEmpty(GameScripts.SaveState.speed))
            {
                speeds = GameScripts.SaveState.speed;
            }
            else
            {
                speeds = GameScripts.GameIni.speed;
            }
            if (string.IsNullOrEmpty(speeds))
            {
                speeds = "0";
            }
            speeds = GameScripts.replace(speeds);
            double n = number.parse(speeds);
            if (speed != 0)
            {
                n = speed;
            }
            // The delay is divided by the player's speed and passed through number.limit with 1:
            // 300 with speed 1.5 gives 200 ms, and a map speed of 150 with player speed 2 gives 75
            // ms.
            n /= GameScripts.SaveState.me.speed;
            n = number.limit(n, 1);
            return (int)n;
        }
        // 移动
        public void walk(fx face)
        {
            saves sv = GameScripts.SaveState;
            GameScripts.SaveState.face = face;
            // Directions follow the numeric keypad; only the pending offset moves here, and matter
            // decides whether the step is accepted.
            switch (face)
            {
                case fx.右:// 6
                    sv.xOffset += 1;
                    break;
                case fx.上: // 8
                    sv.yOffset += 1;
                    break;
                case fx.左: //4
                    sv.xOffset -= 1;
                    break;
                case fx.下:// 2
                    sv.yOffset -= 1;
                    break;
                case fx.右上: // 9
                    sv.xOffset += 1;
                    sv.yOffset += 1;
                    break;
                case fx.左上: // 7
                    sv.xOffset -= 1;
                    sv.yOffset += 1;
                    break;
                case fx.右下: // 3
                    sv.xOffset += 1;
                    sv.yOffset -= 1;
                    break;
                case fx.左下: // 1
                    sv.xOffset -= 1;
                    sv.yOffset -= 1;
                    break;
                case fx.中: // 5
                    return;
                default:
                    return;
            }
            // 中 and unknown directions return before this call, so they trigger no sounds or
            // events.
            matter();
        }
        public async void enter()
        {
            if (GameScripts.SaveState.place == null)
            {
                return;
            }
            // Takes the last item on the cell into the bag and removes it, one item per press,
            // before the cell's enter actions run and the ranges get the "enter" event.
            if (GameScripts.SaveState.place.prop != null && GameScripts.SaveState.place.prop.Count != 0)
            {
                ItemData p = GameScripts.SaveState.place.prop[GameScripts.SaveState.place.prop.Count - 1];
                GameScripts.AddProp(p.label, p.many);
                GameScripts.SaveState.place.prop.RemoveAt(GameScripts.SaveState.place.prop.Count - 1);
            }
            await GameScripts.action(GameScripts.SaveState.place.enter);
            whetering("enter");

        }
        /// <summary>
        /// Stores the open or closed state of a direction in the shared GameScripts.news table,
        /// adding the entry when missing.
        /// </summary>
        public static void set_news(fx news, bool tf)
        {
            if (GameScripts.news.ContainsKey(news))
            {
                GameScripts.news[news] = tf;
            }
            else
            {
                GameScripts.news.Add(news, tf);
            }

        }
        /// <summary>
        /// A direction seen for the first time is registered as open and returns true.
        /// </summary>
        public bool get_news(fx news)
        {
            if (GameScripts.news.ContainsKey(news))
            {
                return GameScripts.news[news];
            }
            else
            {
                GameScripts.news.Add(news, true);
                return GameScripts.news[news];

            }
        }
        /// <summary>
        /// 步伐 
        /// </summary>
        /// <param name="news"></param>
        public async void footing(fx news)
        {
            // The gate for this direction stays closed for the setSpeed delay, so holding a key
            // moves at most once per delay, each direction timed on its own.
            if (get_news(news))
            {
                walk(news);
                set_news(news, false);
                await System.Threading.Tasks.Task.Delay(setSpeed());
                set_news(news, true);
            }
        }
        /// <summary>
        /// 碰撞 不可行走地点的声音
        /// </summary>
        public async void bumps()
        {
            // Looks up to two cells in each of four directions from a walkable current cell and
            // plays a sound for the nearest obstacle in each direction.
            saves sv = GameScripts.SaveState;
            map_obj place = sv.place;
            map_obj[,] path = sv.map.path;
            // length scales the distance passed for the second cell; the adjacent cell always uses
            // 2.
            int length = 3;//判断长度
            int far = 2;//判断距离
            //前方碰撞
            for (int a = 1; a <= far; a++)
            {
                int x = sv.xOffset - a;
                // Coordinates are passed through number.limit against the grid; at x = 0 the
                // checked cell becomes the current walkable cell, so nothing plays toward the
                // edge.
                x = number.limit(x, 0, path.GetLength(0) - 1);
                int y = sv.yOffset;
                y = number.limit(y, 0, path.GetLength(1) - 1);
                if (x >= 0 && place.hinder == true)
                {
                    if (path[x, y] != null && path[x, y].hinder == false)
                    {
                        string voice = "bump.ogg";
                        if (!string.IsNullOrEmpty(path[x, y].otc))
                        {
                            voice = path[x, y].otc;
                        }
                        // Trace: an obstacle one cell away passes 2, two cells away 2 * 3 = 6; the
                        // front side passes it negated.
                        int distance = a * length;
                        if (a == 1)
                        {
                            distance = 2;
                        }
                        GameScripts.Play3DSound(voice, -distance);
                        await System.Threading.Tasks.Task.Delay(50);
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            //后方碰撞
            for (int a = 1; a <= far; a++)
            {
                // The back check mirrors the front one on x + a and passes a positive distance.
                int x = sv.xOffset + a;
                x = number.limit(x, 0, path.GetLength(0) - 1);
                int y = sv.yOffset;
                y = number.limit(y, 0, path.GetLength(1) - 1);
                if (place.hinder == true)
                {
                    if (path[x, y] != null && path[x, y].hinder == false)
                    {
                        string voice = "bump.ogg";
                        if (!string.IsNullOrEmpty(path[x, y].otc))
                        {
                            voice = path[x, y].otc;
                        }
                        int distance = a * length;
                        if (a == 1)
                        {
                            distance = 2;
                        }
                        GameScripts.Play3DSound(voice, distance);
                        await System.Threading.Tasks.Task.Delay(50);
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            //左方碰撞
            for (int a = 1; a <= far; a++)
            {
                // The side checks move along y and use PlayPitchedSound with -0.3 for this side
                // and 0.3 for the other instead of a distance.
                int x = sv.xOffset;
                x = number.limit(x, 0, path.GetLength(0) - 1);
                int y = sv.yOffset - a;
                y = number.limit(y, 0, path.GetLength(1) - 1);
                if (place.hinder == true)
                {
                    if (path[x, y] != null && path[x, y].hinder == false)
                    {
                        string voice = "bump.ogg";
                        if (!string.IsNullOrEmpty(path[x, y].otc))
                        {
                            voice = path[x, y].otc;
                        }
                        GameScripts.PlayPitchedSound(voice, 10, -0.3, 0);
                        await System.Threading.Tasks.Task.Delay(50);
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            //右方碰撞
            for (int a = 1; a <= far; a++)
            {
                int x = sv.xOffset;
                x = number.limit(x, 0, path.GetLength(0) - 1);
                int y = sv.yOffset + a;
                y = number.limit(y, 0, path.GetLength(1) - 1);
                if (place.hinder == true)
                {
                    if (path[x, y] != null && path[x, y].hinder == false)
                    {
                        string voice = "bump.ogg";
                        if (!string.IsNullOrEmpty(path[x, y].otc))
                        {
                            voice = path[x, y].otc;
                        }
                        GameScripts.PlayPitchedSound(voice, 10, 0.3, 0);
                        await System.Threading.Tasks.Task.Delay(50);
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Lets callers pass a direction as its numeric enum value.
        /// </summary>
        public void footing(int news)
        {
            footing((fx)news);
        }
        public async void action(Keys k)
        {
            saves sv = GameScripts.SaveState;


            // Handlers run in this order: covering ranges, the current cell, then the game-wide
            // map keys; movement keys are handled only when the ini enables map keys.
            whetering(async obj =>
            {
                if (obj != null&&obj.key!=null)
                {
                    await GameScripts.action(obj.key.kv[k]);
                }
            });
            if (sv.place != null)
            {
                sv.place.action_key(k);
            }
            if (GameScripts.Game.map_key != null)
            {
                await GameScripts.action(storage.copy(GameScripts.Game.map_key).kv[k]);
            }
            if (GameScripts.GameIni.mapKey)
            {
                // Diagonal pairs are tested before the single-key switch and return, so holding W
                // and D moves 右上 instead of 上 or 右.
                if (keyclass.get_key(Keys.W) && keyclass.get_key(Keys.D))
                {
                    footing(fx.右上);
                    return;
                }
                if (keyclass.get_key(Keys.A, Keys.W))
                {
                    footing(fx.左上);
                    return;
                }
                if (keyclass.get_key(Keys.A, Keys.S))
                {
                    footing(fx.左下);
                    return;
                }
                if (keyclass.get_key(Keys.S, Keys.D))
                {
                    footing(fx.右下);
                    return;
                }
                switch (k)
                {
                    case Keys.W:
                        footing(fx.上);
                        break;
                    case Keys.S:
                        footing(fx.下);
                        break;
                    case Keys.A:
                        footing(fx.左);
                        break;
                    case Keys.D:
                        footing(fx.右);
                        break;
                    case Keys.Enter:
                        enter();
                        break;
                    case Keys.Space:
                        break;
                    case Keys.Z:
                        // Speaks the map name, the committed coordinates and the current brief
                        // from getBrief.
                        GameScripts.SpeakText($"{name}x{sv.x}，y{sv.y}。\n" + getBrief());
                        GameScripts.PlaySound("z.ogg");
                        break;
                    case Keys.F1:
                        GameScripts.panel("show", 1);
                        break;
                    case Keys.F2:
                        GameScripts.OpenBag("", "bag.ogg");
                        break;
                    case Keys.F3:
                        GameScripts.armed_bag("");
                        break;
                    case Keys.F4:
                        GameScripts.armed_column();
                        break;
                    case Keys.F5:
                        GameScripts.skillsMe();
                        break;
                    case Keys.F6:
                        GameScripts.friend_column();
                        break;
                }
            }
        }
    }
}

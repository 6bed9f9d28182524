/*
 * Edits the game's map list through a keyboard-driven cursor inherited from programs<GameMap>.
 * Moving the cursor announces the selected map and starts its music, ambience and a step cue. The
 * key handler first passes every key to the base action, supplying a map edit form for Enter and
 * the ADD prompt chain for new maps. It then handles Ctrl shortcuts that edit single fields of the
 * selected map or game-wide map settings, or that grow the map grid while keeping existing cells.
 */
using System;
using EditorTools;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    public class program_map : programs<GameMap>
    {
        public program_map()
        {
            // The cursor works on the game's own map list, so adds, edits and resizes here change
            // the game data itself.
            this.Cursor.panel = GameScripts.Game.maps;
            Cursor.move(0);
        }
        /// <summary>
        /// Calls the base move with its speech flag off and announces the map here instead. When
        /// the base move fails, false is returned and no sound is freed or started. With bf false
        /// the move is silent, but the previous map's sounds are still freed.
        /// </summary>
        public override bool move(int value, bool bf = true, bool label=true, string voice = "", Func<GameMap, string> newLabel = null)
        {
            if (!base.move(value, false, label))
            {
                return false;
            }
            // The old map's sounds are released before the new map's bgm and ambience are started.
            GameScripts.map_voice_free();
            if (bf==true)
            {
                string rt = "";
                if (Cursor.obj.sel == true)
                {
                    rt = "（已选中）";
                }
                GameScripts.SpeakText(Cursor.obj.label + rt + "；\n" + Cursor.obj.brief);
                GameScripts.bgm(Cursor.obj.bgm);
                GameScripts.PlayLoopOrDefault(Cursor.obj.bjy);
                // A map with a folder plays the fixed "co.dat" cue instead of a step sound, which
                // is built from its foot field through getFoot.
                if (Cursor.obj.folder == null)
                {
                    GameScripts.PlaySound("foot\\" + Cursor.obj.getFoot(Cursor.obj.foot), 0, 0, false);
                }
                else
                {
                    GameScripts.bf_play("co.dat");
                }
            }
            return true;
        }
        /// <summary>
        /// Reloads the map data through mapRefresh, with a sound before it and a spoken
        /// confirmation after.
        /// </summary>
        public void refrish()
        {
            GameScripts.PlaySound("r.ogg", 0, 0, false);
            GameScripts.mapRefresh(GameScripts.Game.maps);
            GameScripts.SpeakText("刷新完成");
        }
        /// <summary>
        /// Builds a new map from eight successive prompts. The label defaults to "地图" plus the list
        /// count plus one, e.g. 地图4 when three maps exist, and both sizes default to 1. The map is
        /// returned, not stored here; the base action receives it through the newObj callback.
        /// </summary>
        public GameMap ADD()
        {
            GameMap mo = new GameMap();
            mo.birth(EditorTools.window.write("地图" + (this.Cursor.panel.Count + 1), "请输入地图的标签"),
                EditorTools.window.write("", "请输入地图的名称"),
                EditorTools.window.write("", "请输入地图的简介"),
                EditorTools.window.write("land.ogg", "请输入地图的脚步声"),
                EditorTools.window.write("", "请输入地图的bgm"),
                EditorTools.window.write("", "请输入地图的环境音"),
                (int)EditorTools.number.parse(EditorTools.window.write("1", "请输入地图的x长度")),
                (int)EditorTools.number.parse(EditorTools.window.write("1", "请输入地图的y长度")));
            // Each loop call below pins one coordinate to 0, mo.x or mo.y, so the callback sets
            // hinder to false on cells along the map's edges.
            if (EditorTools.window.combo("请选择是否默认生成边界", true) == true)
            {
                mo.loop(0, mo.x, 0, 0, (t) =>
                {
                    t.hinder = false;
                }); mo.loop(0, mo.x, mo.y, mo.y, (t) =>
                {
                    t.hinder = false;
                }); mo.loop(0, 0, 0, mo.y, (t) =>
                {
                    t.hinder = false;
                }); mo.loop(mo.x, mo.x, 0, mo.y, (t) =>
                {
                    t.hinder = false;
                }); mo.loop(0, mo.x, mo.y, mo.y, (t) =>
                {
                    t.hinder = false;
                });
            }
            return mo;
        }
        /// <summary>
        /// Every key reaches the base action first, where Enter opens the edit form for the
        /// selected map and add requests use ADD. The switch below then handles map-specific Ctrl
        /// shortcuts. Most of these prompt with the current value as the default and do nothing
        /// when no map is selected.
        /// </summary>
        public override void action(Keys keyData, Action enter = null, Func<GameMap> newObj = null)
        {
            base.action(keyData, () =>
            {
                new Form_map_modify() { CurrentMap = this.Cursor.obj }.Show();
            }, () => { return ADD(); });
            switch (keyData)
            {
                case Keys.Control | Keys.L:
                    {
                        if (Cursor.obj != null)
                        {
                            Cursor.obj.bump = EditorTools.window.write(Cursor.obj.bump, Cursor.obj.label + "障碍物音效编辑");
                        }
                        break;
                    }
                case Keys.Control | Keys.Y:
                    {
                        if (Cursor.obj != null)
                        {
                            // The typed speed is parsed as a long and then cast to int.
                            Cursor.obj.speed = (int)EditorTools.number.parse_long(EditorTools.window.write(Cursor.obj.speed + "", "请输入" + Cursor.obj.label + "的行动速度"));
                        }
                        break;
                    }
                case Keys.Control | Keys.B:
                    {
                        if (Cursor.obj != null)
                        {
                            Cursor.obj.bgm = EditorTools.window.write(Cursor.obj.bgm, Cursor.obj.label + "bgm编辑");
                        }
                        break;
                    }
                case Keys.Control | Keys.H:
                    {
                        if (Cursor.obj != null)
                        {
                            Cursor.obj.bjy = EditorTools.window.write(Cursor.obj.bjy, Cursor.obj.label + "环境音编辑");
                        }
                        break;
                    }
                case Keys.Control | Keys.J:
                    {
                        if (Cursor.obj != null)
                        {
                            Cursor.obj.foot = EditorTools.window.write(Cursor.obj.foot, Cursor.obj.label + "脚步声编辑");
                        }
                        break;
                    }
                case Keys.Control | Keys.K:
                    {
                        // map_key is created on first use, so setKey and window_key always receive
                        // a dictionary.
                        if (GameScripts.Game.map_key == null)
                        {
                            GameScripts.Game.map_key = new dictkey();
                        }
                        setKey(GameScripts.Game.map_key);
                        break;
                    }
                case Keys.Control | Keys.Shift | Keys.K:
                    {
                        if (GameScripts.Game.map_key == null)
                        {
                            GameScripts.Game.map_key = new dictkey();
                        }
                        window_key("地图总", GameScripts.Game.map_key);
                        break;
                    }
                case Keys.Control | Keys.P:
                    {
                        if (Cursor.obj != null)
                        {
                            // The resize builds a fresh map that keeps the old label, texts and
                            // sounds but uses the new sizes. It copies the old path grid into the
                            // new one, then takes over its grid and sizes.
                            GameMap mo = new GameMap();
                            // The prompt shows x-1, and any smaller entry is replaced by x-1 after
                            // an error message. For example, with x = 11 the default is 10, and
                            // entering 8 also yields 10.
                            int mx = (int)EditorTools.number.parse_long(EditorTools.window.write((Cursor.obj.x - 1) + "", "请输入地图的x长度"));
                            if (mx < Cursor.obj.x - 1)
                            {
                                EditorTools.window.error("不能填入小于当前x值的值", "错误");
                                mx = Cursor.obj.x - 1;
                            }
                            int my = (int)EditorTools.number.parse_long(EditorTools.window.write((Cursor.obj.y - 1) + "", "请输入地图的y长度"));
                            if (my < Cursor.obj.y - 1)
                            {
                                EditorTools.window.error("不能填入小于当前y值的值", "错误");
                                my = Cursor.obj.y - 1;
                            }
                            mo.birth(Cursor.obj.label, Cursor.obj.name, Cursor.obj.brief, Cursor.obj.foot, Cursor.obj.bgm, Cursor.obj.bjy, mx, my);
                            // Cells are copied at their old coordinates, over the current map's x
                            // and y range.
                            mo.loop(0, Cursor.obj.x, 0, Cursor.obj.y, (t, x, y) =>
                            {
                                mo.path[x, y] = Cursor.obj.path[x, y];
                            });
                            Cursor.obj.path = mo.path;
                            Cursor.obj.x = mo.x;
                            Cursor.obj.y = mo.y;
                        }
                        break;
                    }
                case Keys.Control | Keys.Q:
                    {
                        // The global map-change event is edited with GameScripts.writes rather
                        // than with the single-line prompt.
                        GameScripts.Game.qt_waying = GameScripts.writes(GameScripts.Game.qt_waying, "全局切图事件编辑");
                        break;
                    }
                case Keys.Control | Keys.R:
                    {
                        refrish();
                        break;
                    }
                case Keys.Control | Keys.U:
                    {
                        if (Cursor.obj != null)
                        {
                            Cursor.obj.brief = EditorTools.window.write(Cursor.obj.brief, Cursor.obj.label + "简介编辑");
                        }
                        break;
                    }
                case Keys.Control | Keys.OemSemicolon:
                    {
                        // Ctrl+; edits the game-wide coordinate sound range, while Ctrl+Shift+;
                        // edits the selected map's own mapVoiceRange.
                        GameScripts.Game.mapVoiceRange = EditorTools.window.write(GameScripts.Game.mapVoiceRange, "坐标音效播放范围编辑");
                        break;
                    }
                case Keys.Control | Keys.Shift | Keys.OemSemicolon:
                    {
                        if (Cursor.obj != null)
                        {
                            Cursor.obj.mapVoiceRange = EditorTools.window.write(Cursor.obj.mapVoiceRange, Cursor.obj.label + "坐标音效范围编辑");
                        }
                        break;
                    }
            }
        }
    }
}

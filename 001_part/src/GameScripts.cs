/*
 * Runs the game side of the editor. Static fields hold the shared audio channels, the project data
 * (Game, GameIni), the save state (SaveState) and the user settings (IniSettings), and every
 * static method here reads or changes them. Startup goes from loading to load, which reads the
 * password, the game data and the settings, unpacks packed audio when needed and starts the "main"
 * plot. Scripts enter through action: it resolves each line's <...> variables with replace and
 * ResolveVarValue, then dispatches on the command word to the helpers for audio, scenes, maps,
 * panels, items, roles, fights, variables and timers. SaveGame(1) and the "birth" and "read"
 * commands replace whole objects under every caller, so code should read SaveState and Game afresh
 * instead of holding on to old references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// Stateless apart from its static fields; the single instance member is an empty method, so
    /// every caller goes through the static members.
    /// </summary>
    public class GameScripts
    {
        #region 静态区
        //bassFree回收数值。用于计数当前回收动作
        public static double bassFree = 0;

        /// <summary>
        /// 场景开关，用于控制场景是否允许运行
        /// </summary>
        public static bool scene_no = true;

        /// <summary>
        /// Written only by scene(): true when the requested scene is TargetKind.None, which is the
        /// value PlayPlotAsync passes, and false for any other kind.
        /// </summary>
        public static bool scene_plot = false;

        /// <summary>
        /// Recomputed on every read from GameIni.label, so it follows whatever GameIni is loaded.
        /// voice_lock(false) extracts the packed audio into this folder, prefixs() prepends it
        /// while Game.voice_lock is set, and dispose() deletes it on exit.
        /// </summary>
        public static string cache
        {
            // No caching: two reads taken before and after GameIni changes can name different
            // folders, so a folder created under the old label stays on disk.
            get
            {
                return @"C:\ProgramData\calnolin\" + GameIni.label + @"\voice";
            }
        }

        /// <summary>
        /// 最后读取或输出tts文本内容
        /// </summary>
        public static string says = "";

        /// <summary>
        /// Hook，用于监视way执行的每一行脚本
        /// </summary>
        public static List<string> journal = new List<string>();

        /// <summary>
        /// 保存播放列表
        /// </summary>
        public static List<EditorTools.bass> plays = new List<EditorTools.bass>();

        /// <summary>
        /// Channel for the data\dat cues. bf_play and bf_loop free it before loading, so a new cue
        /// always replaces the one before it; FreeResourcesAsync also saves and restores it.
        /// </summary>
        public static EditorTools.bass play = new EditorTools.bass();

        public static EditorTools.bass ReserveChannel = new EditorTools.bass();

        /// <summary>
        /// Shared one-shot effect channel used by PlaySound and PlayBackgroundSound;
        /// iniVolume("voice", ..., true) applies the new volume here.
        /// </summary>
        public static EditorTools.bass sound = new EditorTools.bass();

        /// <summary>
        /// Used by the "3df" and "3d" commands and by PlayMovingSoundAsync. FadeAllSounds fades it,
        /// but FadeInAllSounds does not bring it back.
        /// </summary>
        public static EditorTools.bass sound3d = new EditorTools.bass();
        /// <summary>
        /// Only Play3DSound uses this channel, loading it with birth rather than bf, then setting
        /// the pan and calling play.
        /// </summary>
        public static EditorTools.bass sound_move = new EditorTools.bass();

        /// <summary>
        /// 用于保存3D语音实例
        /// </summary>
        public static Dictionary<string, EditorTools.bass> voice3d = new Dictionary<string, EditorTools.bass>();

        public static EditorTools.bass voiceTemp = new EditorTools.bass();

        /// <summary>
        /// Global background music. PlayBgm reloads it only when the requested path differs from
        /// SaveState.bgm, and the "bgm" volume key drives its level.
        /// </summary>
        public static EditorTools.bass music = new EditorTools.bass();

        /// <summary>
        /// Second looping layer, tracked by SaveState.bjy and the "bjy" volume key; PlayLoop and
        /// PlayLoopOrDefault feed it.
        /// </summary>
        public static EditorTools.bass loop = new EditorTools.bass();

        /// <summary>
        /// Weather ambience, tracked by SaveState.btq and the "btq" volume key; SaveGame(1)
        /// restores it only when the saved name is not null.
        /// </summary>
        public static EditorTools.bass weather = new EditorTools.bass();

        /// <summary>
        /// Plot voice lines loaded from sound\plot\. PlayDubbing frees the channel before each
        /// line, so two lines never play on it together.
        /// </summary>
        public static EditorTools.bass dubbing = new EditorTools.bass();

        // 程序预制
        public static EditorTools.simple plans = new EditorTools.simple { so = new List<EditorTools.simple_obj> { new EditorTools.simple_obj(Keys.F2, form_plan) } };

        /// <summary>
        /// The whole savable game state: current and visited maps, hero, variables, timers,
        /// triggers and scene. SaveGame(1) and the "birth" command replace the object itself, so
        /// any reference to an old SaveState.map or SaveState.me stops tracking the game.
        /// </summary>
        public static saves SaveState = new saves();

        /// <summary>
        /// User preferences read from data\ini.dat by load. Its volume dictionary is indexed
        /// directly with the keys "bgm", "bjy", "btq" and "voice", and roling_ini keeps its role
        /// cache here instead of in SaveState.
        /// </summary>
        public static iniGame IniSettings = new iniGame();

        // 战斗时临时保存数据
        public static fight_round FightRound = new fight_round();

        // 游戏数据
        public static game Game = new game();

        // 游戏备份数据
        public static game gms = null;

        /// <summary>
        /// Replaced by a new instance each time armed_bag opens the equipment bag, so nothing kept
        /// in it survives between openings.
        /// </summary>
        public static bag_armed ArmedBag = new bag_armed();
        /// <summary>
        /// Replaced by a new instance on each armed_column call, which also sets scene_temp to
        /// TargetKind.armeds.
        /// </summary>
        public static armed_column ArmedColumn = new armed_column();

        /// <summary>
        /// Created by the "story" command from the current SaveState.scene and then jumped to its
        /// cursor's count.
        /// </summary>
        public static story_plot CurrentStory;

        /// <summary>
        /// Rebuilt by every OpenBag call; its back_voice is the voice argument that OpenBag
        /// receives.
        /// </summary>
        public static bag PropBag;

        public static bool east = true, west = true, north = true, south = true, northeast = true, northwest = true, southwest = true, southeast = true;
        public static Dictionary<EditorTools.fx, bool> news = new Dictionary<EditorTools.fx, bool>();

        /// <summary>
        /// 项目级数据
        /// </summary>
        public static inis GameIni = new inis();

        /// <summary>
        /// 用户提供密码
        /// </summary>
        public static string password = "";

        /// <summary>
        /// 是否完成加载
        /// </summary>
        public static bool loaded = false;

        /// <summary>
        /// Created lazily by background(), and again whenever the old instance has been disposed.
        /// back_close() disposes it and reopens a fresh one.
        /// </summary>
        public static Form_program BackgroundForm = null;

        /// <summary>
        /// Created with the class and disposed by dispose() during shutdown.
        /// </summary>
        public static Form_func FuncForm = new Form_func();
        #endregion

        #region 游戏初始化读取
        /// <summary>
        /// 初始化
        /// </summary>
        public static async void loading()
        {
            // Runs on the calling thread before the background task starts. FreeResourcesAsync
            // calls this same birth again after EditorTools.total.bassFree.
            EditorTools.total.birth();
            // The data loading runs on a pool thread, so the caller's thread stays free. The
            // method is async void, so a caller can neither await it nor catch what it throws.
            await Task.Run(async () =>
            {
                // While load runs, loaded holds whatever codeFunc.compare returns for "0 > 1", and
                // password_bool only returns true once it is true. The line after focus() forces
                // loaded to true no matter what.
                loaded = EditorTools.codeFunc.compare("0 > 1");
                EditorTools.codeFunc.compare("1>0");
                await load();
            });
            // focus() is not awaited, so loaded becomes true without waiting for focus's 100 ms
            // delay and its scene_no gate.
            focus();
            loaded = true;
        }

        /// <summary>
        /// 手动垃圾回收
        /// </summary>
        public static void gc()
        {
            // Collect followed by WaitForPendingFinalizers makes sure the finalizers of collected
            // objects have finished before returning. SaveGame(0), save_data(0) and the "gc"
            // command call this before they write or measure.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// 文件归档
        /// </summary>
        /// <returns></returns>
        public static async Task load()
        {
            // Without data\secret.ini the password stays at its initial value, which password_bool
            // then compares against Game.password and GameIni.password.
            if (File.Exists(@"data\secret.ini"))
            {
                password = EditorTools.storage.read<string>(@"data\secret.ini");
            }

            // Starts the loading cue before the slow data read. bf_play("start.dat") at the end
            // frees play, so the start cue takes over the same channel.
            bf_loop(@"load.dat");
            // Must run before the voice_lock check: Game.voice_lock only exists once load_data has
            // replaced Game with the stored data.
            await load_data();

            // When the project was packed, the archive is unpacked into cache; without this,
            // prefixs() would point at a folder with nothing in it.
            if (Game.voice_lock)
            {
                await voice_lock(false);
            }

            // 用户喜好数据
            if (File.Exists(@"data\ini.dat"))
            {
                // Replaces IniSettings entirely; when the file is missing, the default new
                // iniGame() from the field initializer stays in use.
                IniSettings = EditorTools.storage.read<iniGame>(@"data\ini.dat");
            }

            // If data\debug.dat exists, the "main" plot is not started. The call is not awaited,
            // so load goes on to bf_play while the plot is still being set up.
            if (!File.Exists(@"data\debug.dat"))
            {
                PlayPlotAsync("main");
            }

            bf_play(@"start.dat");
        }
        #endregion

        #region 多平台通用功能
        /// <summary>
        /// 选项卡，获取音量
        /// </summary>
        /// <returns>返回对应音量</returns>
        public static int iniVolume(string value, int target, bool SET)
        {
            // Doubles as getter and setter. With SET false it only returns the stored volume. With
            // SET true it stores target, applies it to the matching channel and returns it.
            // Example: iniVolume("bgm", 40, true) stores 40, calls music.setVolume(40) and returns
            // 40. A key outside the four cases is stored but changes no channel.
            int inivo = IniSettings.volume[value];
            if (SET)
            {
                IniSettings.volume[value] = target;
                inivo = target;
                switch (value)
                {
                    case "bgm":
                        music.setVolume(inivo);
                        break;
                    case "bjy":
                        loop.setVolume(inivo);
                        break;
                    case "btq":
                        weather.setVolume(inivo);
                        break;
                    case "voice":
                        sound.setVolume(inivo);
                        break;
                }
            }
            return inivo;
        }
        #endregion

        #region 选项卡
        /// <summary>
        /// 读取游戏本体数据关键data
        /// </summary>
        public static async Task load_data()
        {
            // The one-millisecond delay makes the method yield once before save_data(1) does its
            // blocking file read.
            await Task.Delay(1);
            // Reads data\game.dat if it exists, otherwise falls back to data\gameData.dat and sets
            // Game.player; with neither file, Game is left unchanged.
            save_data(1);
        }

        /// <summary>
        /// 循环设置属性预制对象数值和属性（不含指定图片素材）
        /// </summary>
        /// <param name="maps">需要更新的列表</param>
        public static void mapRefresh(List<GameMap> maps)
        {
            // Walks the map-definition tree depth first. For each map it clears cell fields that
            // only repeat the map's own values, then pushes a copy into any saved map with the
            // same label, keeping the cells and triggers of that saved map. Maps that were never
            // visited are not added to SaveState.maps.
            foreach (GameMap it in maps)
            {
                //当预制是文件夹，则下一级继续循环
                if (it.folder != null)
                {
                    // Folder entries are only recursed into; they have no grid of their own to
                    // clean.
                    mapRefresh(it.folder);
                    continue;
                }

                //清理根文件夹集成的来自外部的属性
                var cells = it.path;
                // Bounds come from GetLowerBound and GetUpperBound, so the loops cover the whole
                // grid whatever its lower bounds are.
                int xu = cells.GetUpperBound(0), yu = cells.GetUpperBound(1);
                for (int xl = cells.GetLowerBound(0); xl <= xu; xl++)
                {
                    for (int yl = cells.GetLowerBound(1); yl <= yu; yl++)
                    {
                        // This cleanup writes into the definition objects in the list that was
                        // passed in, not into a copy.
                        map_obj xy = cells[xl, yl];
                        if (xy != null)
                        {
                            // A cell field equal to the map-level value is blanked, so a cell
                            // keeps only its own overrides. Example: map bgm "town.ogg" and cell
                            // bgm "town.ogg" make the cell's bgm ""; a cell with "cave.ogg" keeps
                            // it.
                            if (xy.bgm == it.bgm)
                                xy.bgm = "";
                            if (xy.bjy == it.bjy)
                                xy.bjy = "";
                            if (xy.brief == it.brief)
                                xy.brief = "";
                            if (xy.bump == it.bump)
                                xy.bump = "";
                            if (xy.foot == it.foot)
                                xy.foot = "";
                            // An empty list replaces a null prop list, so the saved copy and later
                            // code can enumerate the cell's items.
                            if (xy.prop == null)
                                xy.prop = new List<ItemData>();
                        }
                    }
                }

                // The copy is taken after the cleanup, so the saved map receives the cleaned cell
                // values and not the edited definition object itself.
                GameMap copy = EditorTools.storage.copy(it);
                for (int i = 0; i < SaveState.maps.Count; i++)
                {
                    if (SaveState.maps[i].label == copy.label)
                    {
                        // The old grid is kept so that runtime cell state from the save can be
                        // merged back after the swap.
                        map_obj[,] oldPath = SaveState.maps[i].path;
                        SaveState.maps[i] = copy;
                        // If the replaced map is the one in play, SaveState.map is pointed at the
                        // new object, so the current map and its list entry stay the same
                        // instance.
                        if (SaveState.map.label == SaveState.maps[i].label)
                            SaveState.map = SaveState.maps[i];

                        // Walks the old grid with EditorTools.total.loop from 0 to GetLength - 1
                        // on each axis, reading the matching cell of the new grid for each
                        // position.
                        EditorTools.total.loop<map_obj>(0, oldPath.GetLength(0) - 1, 0, oldPath.GetLength(1) - 1, oldPath, delegate (int x, int y, map_obj obj)
                        {
                            map_obj cell = SaveState.maps[i].path[x, y];
                            bool ok = true;

                            // A cell that exists only in the old saved grid is moved into the new
                            // one. ok becomes false only when both cells are null, and that case
                            // leaves the position empty.
                            if (cell == null)
                            {
                                if (obj != null)
                                    SaveState.maps[i].path[x, y] = obj;
                                else
                                    ok = false;
                            }

                            // When both grids have a cell, only trigger comes from the old one, so
                            // switched triggers survive a refresh while every other field comes
                            // from the new definition.
                            if (ok && obj != null && cell != null)
                            {
                                cell.trigger = obj.trigger;
                            }
                        });

                        // Stops after the first saved map with this label; a later duplicate label
                        // would not be updated.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 阶段性清空垃圾数据
        /// </summary>
        public static async Task FreeResourcesAsync()
        {
            // Restarts the audio engine without losing playback. Every known channel saves its
            // state, EditorTools.total.bassFree and birth run, then the same channels read their
            // state back. The work runs on a pool thread.
            await Task.Run(delegate
            {
                // 播放列表之外，全局声道和存档里的3D声道也要记下，重启后恢复
                List<EditorTools.bass> channels = plays.Concat(new[] { play, sound, sound3d, sound_move, music, loop, weather, dubbing })
                    .Concat(SaveState.voice3d.Values).Concat(SaveState.sound3d?.Values ?? Enumerable.Empty<EditorTools.bass>()).ToList();
                foreach (EditorTools.bass it in channels)
                    it.save();
                foreach (EditorTools.bass it in voice3d.Values)
                    it.save();
                // voice_sign may be null for a map without sign audio; the same check guards the
                // read loop below.
                if (SaveState.map.voice_sign != null)
                {
                    foreach (Position it in SaveState.map.voice_sign)
                        it.player.save();
                }

                // The teardown and restart sit between the save and read passes; read must follow
                // birth, or the channels would be restored into the engine that was just freed.
                EditorTools.total.bassFree();
                EditorTools.total.birth();

                foreach (EditorTools.bass it in channels)
                    it.read();
                foreach (EditorTools.bass it in voice3d.Values)
                    it.read();
                if (SaveState.map.voice_sign != null)
                {
                    foreach (Position it in SaveState.map.voice_sign)
                        it.player.read();
                }
            });
        }

        /// <summary>
        /// 回收累计，当达到阈值自动回收数据
        /// </summary>
        public static async Task freeAdd(double freeMany = 0)
        {
            // Counts calls and restarts the audio engine at a threshold. The threshold is the
            // argument if nonzero, else IniSettings.freeMany if nonzero, else 5000. Example: with
            // both at 0, the 5000th call runs FreeResourcesAsync. The counter resets only after
            // that await, so calls made meanwhile keep counting.
            bassFree++;
            if (freeMany == 0)
                freeMany = IniSettings.freeMany;
            if (freeMany == 0)
                freeMany = 5000;
            if (bassFree >= freeMany)
            {
                await FreeResourcesAsync();
                bassFree = 0;
            }
        }

        /// <summary>
        /// 物品更新
        /// </summary>
        public static void propRefresh()
        {
            // Refreshes owned items after their definitions change. For each non-folder definition
            // in Game.props, every same-label entry in the hero's bag and in each remembered
            // role's bag becomes a fresh copy that keeps its old many. Example: a potion held with
            // many 3 picks up the new definition and still has many 3.
            alllist(Game.props, delegate (ItemData pr)
            {
                roles me = SaveState.me;
                for (int mei = 0; mei < me.bag.Count; mei++)
                {
                    if (me.bag[mei].label == pr.label)
                    {
                        // many is read before the entry is replaced, because the copy carries the
                        // definition's own quantity.
                        var me_many = me.bag[mei].many;
                        me.bag[mei] = EditorTools.storage.copy(pr);
                        me.bag[mei].many = me_many;
                    }
                }

                foreach (roles ro in SaveState.roleing)
                {
                    for (int boi = 0; boi < ro.bag.Count; boi++)
                    {
                        if (ro.bag[boi].label == pr.label)
                        {
                            var bo_many = ro.bag[boi].many;
                            ro.bag[boi] = EditorTools.storage.copy(pr);
                            ro.bag[boi].many = bo_many;
                        }
                    }
                }
            });
        }
        #endregion

        #region 编辑功能
        /// <summary>
        /// 计算剧情标签文字总数
        /// </summary>
        public static long plotCount(List<PlotScript> pl, long lengths)
        {
            // Totals the text length of every plot line in the tree by threading the running total
            // through the recursion. Example: two plots whose panels hold "ab" and "cde", started
            // at 0, return 5.
            foreach (PlotScript it in pl)
            {
                if (it.folder != null)
                {
                    lengths = plotCount(it.folder, lengths);
                }
                else
                {
                    // Builds a plot's cursor on demand, so counting also initializes any plot
                    // whose cursor was not built yet.
                    if (it.cursor == null)
                        it.birth();
                    foreach (plot_obj lit in it.cursor.panel)
                        lengths += lit.text.Length;
                }
            }

            return lengths;
        }
        #endregion

        #region 画面相关操作
        /// <summary>
        /// 设定标题
        /// </summary>
        /// <param name="text">标题内文本</param>
        public static void title(string text)
        {
            // An empty title falls back to the project title from GameIni; any other text is used
            // as given.
            if (text == "")
                text = GameScripts.GameIni.title;
            Form1.fw.Text = text;
        }

        /// <summary>
        /// 显示图片数据
        /// </summary>
        /// <param name="path">图片路径</param>
        public static void picture(string path)
        {
            //描绘是硬编码，不参与自定义操作，所以路径很简单
            if (File.Exists(@"draw\" + path))
            {
                // StretchImage is set before the swap and AutoSize with Dock.Fill after it. The
                // old image is disposed only after the control holds the new one, so the control
                // never shows a disposed image.
                Form1.fw.picture().SizeMode = PictureBoxSizeMode.StretchImage;
                // Image.FromFile keeps the file locked while the image is in use, so a drawn file
                // stays locked until a later picture call replaces and disposes it. A missing file
                // is silently ignored by the check above.
                Image ima = Image.FromFile(@"draw\" + path);
                Image old = Form1.fw.picture().Image;
                Form1.fw.picture().Image = ima;
                old?.Dispose();
                Form1.fw.picture().SizeMode = PictureBoxSizeMode.AutoSize;
                Form1.fw.picture().Dock = DockStyle.Fill;
            }
        }
        #endregion

        #region 音效功能
        /// <summary>
        /// 在打包前加密处理所有音频文件夹
        /// </summary>
        public static async Task voice_lock(bool result)
        {
            // true packs the "audio" folder into data\voice.dat and sets Game.voice_lock; the flag
            // reaches disk only when save_data(0) runs later. false leaves the flag alone and
            // unpacks the archive into cache so prefixs() paths resolve.
            if (result)
            {
                await EditorTools.Zip.Lock("audio", @"data\voice.dat", "ZIP_PASSWORD_PLACEHOLDER");
                Game.voice_lock = result;
            }
            else
            {
                // The old cache folder is removed first, so files left from an earlier unpack
                // cannot mix with the new contents.
                if (Directory.Exists(cache))
                    Directory.Delete(cache, true);
                // File.Delete does nothing when the file is missing, so this needs no existence
                // check.
                File.Delete(@"data\voice.dat.temp");
                await EditorTools.Zip.open(@"data\voice.dat", cache, "ZIP_PASSWORD_PLACEHOLDER");
            }
        }

        /// <summary>
        /// 在打包前加密处理所有音频文件
        /// </summary>
        public static async void voice_lock()
        {
            // Editor-side wrapper; the notice appears only after the packing has finished.
            await voice_lock(true);
            EditorTools.window.show("加密打包完成，您可以删除根目录下的原本音频文件夹，但请保留备份，以免无法修改。", "提示");
        }

        /// <summary>
        /// 启用明文音效
        /// </summary>
        public static void voice_open()
        {
            // Switches back to plain audio folders: prefixs() returns "" again and the archive is
            // deleted. Files already unpacked into cache stay until dispose removes the folder.
            Game.voice_lock = false;
            File.Delete(@"data\voice.dat");
        }
        #endregion

        #region way函数功能区
        /// <summary>
        /// 打开界面时用于重建对应数据，因此数据不可保留
        /// </summary>
        /// <param name="project">项目名称相同的专辑会被刷新</param>
        public static void back_refresh(string project)
        {
            // Rebuilds a runtime list from its editor source arrays whenever the matching screen
            // opens, dropping everything the previous list held. "技能" rebuilds Game.skill, "面板"
            // resets each panel cursor to 0, "装备" rebuilds Game.armed and "角色" rebuilds Game.role.
            // Any other project name changes nothing.
            switch (project)
            {
                //技能界面使用
                case "技能":
                    Game.skill = new List<skill>();

                    for (int ski = 0; ski < Game.skills.Count; ski++)
                    {
                        skill sk = new skill();
                        sk.label = Game.skills[ski].label;
                        sk.data = Game.skills[ski].array;
                        // Each rebuilt skill gets only its label and array data before birth("\t")
                        // fills in the rest.
                        sk.birth("\t");
                        Game.skill.Add(sk);
                    }
                    break;
                case "面板":
                    foreach (panel it in Game.panels)
                        it.cursor.move(0);
                    break;
                //装备专辑界面使用
                case "装备":
                    Game.armed = new List<armed>();
                    for (int ari = 0; ari < Game.armeds.Count; ari++)
                    {
                        armed ar = new armed();
                        ar.label = Game.armeds[ari].label;
                        // The three single-element arrays and a new skill give these fields
                        // non-null values before birth runs.
                        ar.lose = new string[] { "" };
                        ar.wear = new string[] { "" };
                        ar.off = new string[] { "" };
                        ar.skill = new skill();
                        ar.data = Game.armeds[ari].array;
                        ar.birth();
                        Game.armed.Add(ar);
                    }
                    break;
                //角色界面使用
                case "角色":
                    Game.role = new List<roles>();
                    for (int roi = 0; roi < Game.roles.Count; roi++)
                    {
                        roles ro = new roles();
                        ro.label = Game.roles[roi].label;
                        ro.data = Game.roles[roi].array;
                        // The four bonus fields are set to 1.0 before birth, so every rebuilt role
                        // starts from the same base values.
                        ro.HpBonus = 1.0000;
                        ro.MpBonus = 1.0000;
                        ro.AttackBonus = 1.0000;
                        ro.defo = 1.0000;
                        ro.birth("\t");
                        Game.role.Add(ro);
                    }
                    break;
            }
        }

        /// <summary>
        /// 使用预制文本设定界面赋以数据后接受输入，成功返回用户输入的内容，失败返回null。重置输入应返回空字符串
        /// </summary>
        /// <param name="text">输出文本内容</param>
        /// <param name="title">标题</param>
        /// <returns>对应输入内容</returns>
        public static string[] writes(string[] text, string title)
        {
            // Passes plans along, which registers F2 to open form_plan while the input dialog is
            // shown.
            return EditorTools.window.writes(text, title, plans);
        }

        /// <summary>
        /// 发出对战信息
        /// </summary>
        /// <param name="value">信息正文</param>
        public static void fight_write(string value)
        {
            new Form_fight_write();
        }

        /// <summary>
        /// 关闭时执行存档中的关闭脚本
        /// </summary>
        public static async void ShutdownAsync()
        {
            // Runs the save's shutdown script through action. As an async void method, it lets the
            // caller go on before the script finishes.
            await action(SaveState.dispose);
        }
        #endregion

        #region n('her')系列功能
        public void handel_birth()
        {
        }
        #endregion

        #region 1'way系列功能
        /// <summary>
        /// 预制朗读和播放语音
        /// </summary>
        /// <param name="text">朗读文本和播放音频名混合</param>
        public static void SpeakText(object text)
        {
            // Any object is formatted to text, and null becomes "". Two replace passes resolve
            // variables whose values themselves contain <...> markers. The result is normalized
            // with regular, spoken, stored in says and written to journal. Empty text does
            // nothing.
            string tts = string.Format("{0}", text);
            if (tts != "")
            {
                tts = GameScripts.replace(tts, null, null, null, null, null);
                tts = GameScripts.replace(tts, null, null, null, null, null);

                tts = EditorTools.StringUtil.regular(tts);

                EditorTools.tts.say(tts);
                says = tts;
                journal.Add("tts输出：" + tts);
            }
        }
        #endregion

        #region 2'way系列功能

        #region sound
        /// <summary>
        /// bf_play and bf_loop differ only in the call that loads the file (bf or bx). The same
        /// pairing runs through the class: bx for music, loop and weather, bf for one-shot effects.
        /// </summary>
        public static void bf_play(string path)
        {
            play.free();
            play.bf(@"data\dat\" + path);
        }

        public static void bf_loop(string path)
        {
            play.free();
            play.bx(@"data\dat\" + path);
        }

        /// <summary>
        /// Returns the name that StringUtil.wbz picks from the file list of prefixs() + "sound\" +
        /// path, or "" when that folder does not exist. It adds prefixs() itself, so callers pass
        /// the bare relative path.
        /// </summary>
        public static string bf_folder(string path)
        {
            path = prefixs() + "sound\\" + path;
            string back = "";
            if (Directory.Exists(path))
            {
                back = EditorTools.StringUtil.wbz(EditorTools.total.fileList(path));
            }
            return back;
        }

        /// <summary>
        /// way指令，播放一个单次音效
        /// </summary>
        /// <param name="path">音效文件地址</param>
        /// <param name="pan">声像</param>
        /// <param name="pitch">相较于正常数值相差的半音</param>
        /// <param name="rands">是否拿文件夹路径下随机文件</param>
        public static void PlaySound(string path, double pan = 0, double pitch = 0, bool rands = false)
        {
            // Resolves variables, then chooses between a URL and a local path under prefixs() +
            // "sound\". After loading it resets the pan to 0, applies the "voice" volume and the
            // pitch, and sets the pan only when one was given. Example: PlaySound("door.ogg")
            // loads sound\door.ogg, or cache\sound\door.ogg when Game.voice_lock is set.
            path = replace(path, null, null, null, null, null);
            if (!EditorTools.StringUtil.url(path))
            {
                string src = prefixs() + "sound\\" + path;
                // With rands and an existing folder, a file name from bf_folder is appended; when
                // path names a file, it is used as is.
                if (rands && Directory.Exists(src))
                {
                    src += @"\" + bf_folder(path);
                }
                sound.bf(src);
            }
            else
            {
                sound.bf(path);
            }
            // Resetting the pan first stops an earlier effect's pan from carrying over when this
            // call's pan is 0.
            sound.setPan(0);
            sound.setVolume(IniSettings.volume["voice"]);
            sound.tone(pitch);
            if (pan != 0)
                sound.setPan(pan);
        }

        /// <summary>
        /// Each call creates its own channel, so these sounds can overlap with sound and with each
        /// other. The callback at length() + 1 frees the channel afterwards. The path gets no
        /// variable resolution, and the volume is taken as given, not from IniSettings.
        /// </summary>
        public static void PlayPitchedSound(string path, double volume, double pitch, double pan)
        {
            EditorTools.bass bfq = new EditorTools.bass();
            bfq.bf(prefixs() + "sound\\" + path);
            bfq.setVolume(volume);
            bfq.setPan(pan);
            bfq.tone(pitch);
            bfq.callBack(bfq.length() + 1, delegate ()
            {
                bfq.free();
            });
        }

        /// <summary>
        /// Audio path builders here prepend this prefix. It returns the cache folder plus a
        /// backslash while Game.voice_lock is set, otherwise "", which leaves paths relative to the
        /// working directory.
        /// </summary>
        public static string prefixs()
        {
            string pres = "";
            if (Game.voice_lock)
                pres = GameScripts.cache + "\\";
            return pres;
        }

        /// <summary>
        /// way指令，播放特殊高低音/滑音音效/
        /// </summary>
        public static void PlayBackgroundSound(string path, double value)
        {
            // Reuses the shared sound channel with a tone change and an explicit play(). The
            // volume and pan are not reset, so those of the previous effect stay in force.
            path = replace(path, null, null, null, null, null);
            sound.bf(prefixs() + "sound\\" + path);
            sound.tone(value);
            sound.play();
        }

        /// <summary>
        /// 播放带声像偏移的音效
        /// </summary>
        public static void Play3DSound(string path, double value)
        {
            path = replace(path, null, null, null, null, null);
            sound_move.birth(prefixs() + "sound\\" + path);
            sound_move.setPan(value);
            sound_move.play();
        }

        /// <summary>
        /// 使用3d文件，自动定位角色
        /// </summary>
        public static void Play3DSoundForRole(string path, roles ro)
        {
            // Chooses the pan from the role's side: TargetKind.Team gives 5, TargetKind.your gives
            // -5, anything else gives 0. A null path is turned into "" before playing.
            int position = 0;
            switch (ro.scene)
            {
                case TargetKind.Team:
                    position = 5;
                    break;
                case TargetKind.your:
                    position = -5;
                    break;
                default:
                    position = 0;
                    break;
            }
            Play3DSound(path ?? "", position);
        }
        
        /// <summary>
        /// 3D播放
        /// </summary>
        /// <param name="time">执行时间</param>
        /// <param name="p1">起点</param>
        /// <param name="p2">终点</param>
        public static async void PlayMovingSoundAsync(string path, int time, int p1, int p2)
        {
            // async void with the work on a pool thread, so the caller does not wait for the move.
            // time, p1 and p2 go to sound3d.move unchanged.
            path = replace(path, null, null, null, null, null);
            await Task.Run(delegate
            {
                sound3d.move(prefixs() + "sound\\" + path, time, p1, p2);
            });
        }

        /// <summary>
        /// 根据技能中的pv(pos)自动播放音效
        /// </summary>
        public static void bf_wave(string path, roles ro, skill sk)
        {
            // Team roles move the sound from 10 to -5 and TargetKind.your roles from -10 to 5,
            // with the duration taken from sk.both.n2 cut to an int. For any other scene nothing
            // plays.
            switch (ro.scene)
            {
                case TargetKind.Team:
                    PlayMovingSoundAsync(path, (int)sk.both.n2, 10, -5);
                    break;
                case TargetKind.your:
                    PlayMovingSoundAsync(path, (int)sk.both.n2, -10, 5);
                    break;
            }
        }
        #endregion

        #region bgm
        /// <summary>
        /// way指令，播放全局bgm
        /// </summary>
        public static void PlayBgm(string path)
        {
            // The volume is reapplied on every call. The channel is freed and reloaded only when
            // the path changes, so repeated calls with the same name don't restart the music.
            // SaveGame(1) relies on this by first passing " " to force a change. URLs are used as
            // given; local names go under prefixs() + "music\".
            path = replace(path, null, null, null, null, null);
            music.setVolume(IniSettings.volume["bgm"]);
            if (path != SaveState.bgm)
            {
                SaveState.bgm = path;
                music.free();
                if (!EditorTools.StringUtil.url(path)) {
                    music.bx(prefixs() + "music\\" + path);
                }
                else
                {
                    music.bx(path);
                }
            }
        }
        /// <summary>
        /// way指令，播放全局bgm
        /// </summary>
        public static void bgm(string path)
        {
            // A non-empty SaveState.bgms, set by the "bgms" command, overrides the requested
            // track, so scripts cannot change the music while it is pinned.
            if (SaveState.bgms == "" || SaveState.bgms == null)
            {
                PlayBgm(path);
            }
            else
            {
                PlayBgm(SaveState.bgms);
            }
        }

        /// <summary>
        /// way指令，播放独立bgm实例，不影响全局
        /// </summary>
        public static void PlayLoop(string path)
        {
            // Works like PlayBgm for the loop layer, except that SaveState.bjy is written on every
            // call, after the comparison.
            path = replace(path, null, null, null, null, null);
            loop.setVolume(IniSettings.volume["bjy"]);
            if (path != SaveState.bjy)
            {
                loop.free();
                if (!EditorTools.StringUtil.url(path)) {
                    loop.bx(prefixs() + "loop\\" + path);
                }
                else { loop.bx(path); }
            }
            SaveState.bjy = path;
        }

        /// <summary>
        /// 塞入天气实例
        /// </summary>
        public static void PlayWeather(string path)
        {
            // Works like PlayLoop for the weather layer: it reloads only on a changed name and
            // always records SaveState.btq.
            path = replace(path, null, null, null, null, null);
            weather.setVolume(IniSettings.volume["btq"]);
            if (path != SaveState.btq)
            {
                weather.free();
                if (!EditorTools.StringUtil.url(path))
                {
                    weather.bx(prefixs() + "weather\\" + path);
                }
                else
                {
                    weather.bx(path);
                }
            }
            SaveState.btq = path;
        }

        /// <summary>
        /// 播放独立bgm实例，不影响全局，前提是没有束缚
        /// </summary>
        /// <param name="path"></param>
        public static void PlayLoopOrDefault(string path)
        {
            // A non-empty SaveState.bjys, set by "bjys", pins the loop layer and replaces the
            // requested path.
            if (SaveState.bjys == "" || SaveState.bjys == null)
            {
                PlayLoop(path);
            }
            else
            {
                PlayLoop(SaveState.bjys);
            }
        }

        /// <summary>
        /// 播放天气交互，前提是没有束缚
        /// </summary>
        public static void PlayWeatherOrDefault(string path)
        {
            // A non-empty SaveState.btqs, set by "btqs", pins the weather and replaces the
            // requested path.
            if (SaveState.btqs == "" || SaveState.btqs == null)
            {
                PlayWeather(path);
            }
            else
            {
                PlayWeather(SaveState.btqs);
            }
        }
        #endregion

        #region voice
        public static void PlayDubbing(string path)
        {
            // The line is resolved for variables, the previous line is freed, and the new one is
            // read from sound\plot\ under prefixs().
            path = replace(path, null, null, null, null, null);
            dubbing.free();
            dubbing.bf(prefixs() + "sound\\plot\\" + path);
        }
        #endregion

        #region comprehensive
        /// <summary>
        /// way指令，背景音逐渐降调
        /// </summary>
        /// <param name="length">音频长度，整数。秒=1000*长度</param>
        public static void FadeAllSounds(int length)
        {
            // Fades sound, music, loop, dubbing, weather, sound3d and every voice3d channel toward
            // 0 over length. FadeInAllSounds brings back only sound, music, loop and dubbing, so
            // the other channels stay silent until something else sets their volume.
            sound.fade(length, 0);
            music.fade(length, 0);
            loop.fade(length, 0);
            dubbing.fade(length, 0);
            weather.fade(length, 0);
            sound3d.fade(length, 0);
            foreach (EditorTools.bass it in voice3d.Values)
            {
                it.fade(length, 0);
            }
        }

        /// <summary>
        /// way指令，渐入调回
        /// </summary>
        /// <param name="length">音频长度，整数。秒=1000*长度</param>
        /// <param name="volume">音量基准</param>
        public static void FadeInAllSounds(int length, double volume)
        {
            // Used by the "fin" command, which passes volume 1 when its second argument is empty.
            sound.appear(length, volume);
            music.appear(length, volume);
            loop.appear(length, volume);
            dubbing.appear(length, volume);
        }
        #endregion

        #region story_writeeo数据处理
        /// <summary>
        /// 界面预制特殊按键
        /// </summary>
        public static void form_plan()
        {
            // Shows the dialog modally and reads result before Dispose, since the value has to be
            // read from the form before it is disposed. The text is then handed to
            // EditorTools.total.control_v.
            Form_advance form = new Form_advance();
            form.Text = "预制";
            form.ShowDialog();
            string result = form.result;
            form.Dispose();
            EditorTools.total.control_v(result);
        }
        #endregion

        #region 文件和界面设置
        /// <summary>
        /// 进度条，用来读取和保存场景和状态用的。就是游戏的进度存档
        /// </summary>
        /// <param name="value">0保存,1读取</param>
        /// <returns></returns>
        public static bool SaveGame(int value = 0)
        {
            // value 0 stores clocks and SaveState to data\save.dat and returns true. value 1 loads
            // that file, then rebuilds clocks and audio from it, and returns false when no save
            // exists. Any other value does nothing and returns false.
            bool result = false;
            switch (value)
            {
                case 0:
                    gc();
                    foreach (clock it in GameScripts.SaveState.time)
                    {
                        // Each clock saves its own state before serialization, so the saved list
                        // holds their current progress.
                        it.save();
                    }

                    EditorTools.storage.save(@"data\save.dat", SaveState);

                    result = true;
                    break;
                case 1:
                    if (File.Exists(@"data\save.dat"))
                    {
                        // Stops and clears the running clocks before SaveState is replaced; they
                        // would otherwise keep firing next to the loaded ones.
                        time_clear();
                        if (SaveState.map != null)
                            SaveState.map.sign_clear_bf();
                        SaveState = EditorTools.storage.read<saves>(@"data\save.dat");
                        // Replaces the maps entry that shares the current map's label with
                        // SaveState.map itself, so changes to the current map also show in the
                        // maps list.
                        for (int mei = 0; mei < SaveState.maps.Count; mei++)
                        {
                            if (SaveState.maps[mei].label == SaveState.map.label)
                                SaveState.maps[mei] = SaveState.map;
                        }
                        //恢复计时器
                        foreach (clock it in GameScripts.SaveState.time)
                        {
                            // Only clocks saved as open are restarted; the others come back
                            // paused.
                            if (it.open)
                                it.read();
                        }
                        //用存档数据恢复音频
                        string BGM = SaveState.bgm, BJY = SaveState.bjy, BTQ = SaveState.btq;
                        music.stop();
                        GameScripts.PlayBgm(" ");
                        loop.stop();
                        GameScripts.PlayLoop(" ");
                        weather.stop();
                        // The static voice3d channels are freed, so map-position voices from
                        // before the load stop playing.
                        foreach (EditorTools.bass it in voice3d.Values)
                            it.free();
                        GameScripts.PlayWeather(" ");

                        GameScripts.PlayBgm(BGM);
                        GameScripts.PlayLoop(BJY);
                        // Weather is restored only when the saved name is not null, while music
                        // and loop are restored in every case.
                        if (BTQ != null) GameScripts.PlayWeather(BTQ);

                        if (SaveState.map != null)
                        {
                            // After a load, voices and bfVoiceSign are both called on the loaded
                            // map; when there is no save file, only bfVoiceSign runs, on the
                            // current map.
                            SaveState.map.voices(null);
                            SaveState.map.bfVoiceSign(null);
                        }

                        result = true;
                    }
                    else
                    {
                        result = false;
                        if (SaveState.map != null)
                            SaveState.map.bfVoiceSign(null);
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// 进度条，用来读取和保存场景和状态用的。就是游戏的进度存档
        /// </summary>
        /// <param name="value">0设计师保存,1设计师读取</param>
        public static void save_data(int value = 0)
        {
            // value 0 writes GameIni and Game to disk; value 1 reads Game back. The write is
            // skipped while gms is set, because during a "read" swap Game holds external data that
            // must not overwrite data\game.dat.
            switch (value)
            {
                case 0:
                    gc();
                    if (gms == null)
                    {
                        EditorTools.storage.save<inis>(@"data\game.ini", GameIni);
                        EditorTools.storage.save<game>(@"data\game.dat", Game);
                    }
                    break;
                case 1:
                    // data\game.dat is preferred. Falling back to data\gameData.dat also sets
                    // Game.player, and password_bool refuses access whenever that file exists.
                    if (File.Exists(@"data\game.dat"))
                    {
                        Game = EditorTools.storage.read<game>(@"data\game.dat");
                    }
                    else if (File.Exists(@"data\gameData.dat"))
                    {
                        Game = EditorTools.storage.read<game>(@"data\gameData.dat");
                        Game.player = true;
                    }
                    break;
            }


        }
        #endregion

        #region back界面设置
        /// <summary>
        /// 确认密码有效性
        /// </summary>
        public static bool password_bool()
        {
            // Returns false until loading finishes and whenever data\gameData.dat exists, and true
            // when no game password is set. Otherwise the user password must equal both
            // Game.password and GameIni.password and data\secret.ini must exist. Example: a
            // matching password with secret.ini deleted still returns false.
            if (!loaded)
                return false;
            if (File.Exists(@"data\gameData.dat"))
                return false;
            if (string.IsNullOrEmpty(Game.password))
                return true;
            else
                return
                    (password == Game.password && password == GameIni.password) && File.Exists(@"data\secret.ini");
        }

        /// <summary>
        /// 关闭返回游戏界面
        /// </summary>
        public static void back_close()
        {
            // Dispose followed by background() swaps in a new form, because background() sees
            // IsDisposed and builds another one.
            BackgroundForm.Dispose();
            background();
        }

        /// <summary>
        /// 唤起游戏界面，只加载不跳转到页面
        /// </summary>
        public static void background()
        {
            // Reuses the live form, or creates a new one when none exists yet or the old one was
            // disposed.
            if (BackgroundForm == null || BackgroundForm.IsDisposed)
                BackgroundForm = new Form_program();
            BackgroundForm.Show();
        }
        #endregion

        #region scene设置
        /// <summary>
        /// 改变场景效果和显示内容
        /// </summary>
        /// <param name="vt">场景对应变量</param>
        /// <param name="fight">是否是战斗中</param>
        public static void scene(TargetKind vt, bool fight = false)
        {
            //是否从黑色到别的界面转变
            if (vt == TargetKind.None)
                scene_plot = true;
            else
                scene_plot = false;

            // Outside fights, switching to any scene other than TargetKind.Front or
            // TargetKind.None marks the hero as TargetKind.Self again. Example:
            // scene(TargetKind.map) resets it, scene(TargetKind.Front) leaves it alone.
            SaveState.scene = vt;
            //非战斗和地图情况下
            if (vt != TargetKind.Front && vt != TargetKind.None && !fight)
                SaveState.me.our = TargetKind.Self;
        }

        /// <summary>
        /// 场景开关开
        /// </summary>
        public static void scene_open()
        {
            // Sets the scene_no flag that delay() clears for the length of its wait.
            scene_no = true;
        }

        /// <summary>
        /// 场景开关闭
        /// </summary>
        public static void scene_close()
        {
            // The "bfh" and "load" commands call this to close the scene gate while their work
            // runs.
            scene_no = false;
        }

        /// <summary>
        /// Clearing scene_temp closes any popup layer (bag, panel, show). The method then plays
        /// "map.ogg", or the given voice when one is passed.
        /// </summary>
        public static void ReturnScene(string voice = "")
        {
            //pn还原功能
            SaveState.scene_temp = TargetKind.None;

            if (string.IsNullOrEmpty(voice))
                PlaySound("map.ogg");
            else
                PlaySound(voice);
        }

        /// <summary>
        /// 改变视角到剧情，并播放指定剧情
        /// </summary>
        /// <param name="name">剧情名</param>
        public static async Task PlayPlotAsync(string name)
        {
            // The wait for window focus comes first. The search matches each plot's name, not its
            // label, including plots inside folders. The match is copied into SaveState.plot and
            // the scene becomes TargetKind.None. An unknown name returns with the state unchanged.
            await focus();

            //找到名为name，但不是含文件夹属性地程序预制后，将其内容赋予至主数据中的剧情面板。
            PlotScript obj = FindEntry<PlotScript>(Game.plots, name, delegate (PlotScript p)
            {
                if (p.name == name)
                    return true;
                else
                    return false;
            });

            //如果找不到名为name的程序预制，返回
            if (obj == null)
                return;

            // A copy, so moving through the plot never changes the definition kept in Game.plots.
            SaveState.plot = EditorTools.storage.copy(obj);

            scene(TargetKind.None);

            SaveState.scene = TargetKind.None;
            // The offset is minus the number of plot objects, e.g. -12 for a plot with 12 lines,
            // passed with true.
            SaveState.plot.move(-SaveState.plot.plotObjects.Count, true);
        }

        /// <summary>
        /// 选项卡面板独有
        /// </summary>
        public static async void panel(string name, double l = 1, bool pop = false)
        {
            // A normal open pushes the current panel's name onto panelNames, which "panelf" reads
            // later; a pop open does not. The push happens before the lookup, so an unknown name
            // still adds a history entry.
            await focus();

            if (!pop)
                SaveState.panelNames.Add(SaveState.panel.name);

            panel pn = FindEntry<panel>(Game.panels, name, (panel p) =>
            {
                if (p.name == name)
                    return true;
                else
                    return false;
            });

            if (pn == null)
                return;

            // Works on a copy, so cursor moves and script changes never reach the definition in
            // Game.panels.
            pn = EditorTools.storage.copy(pn);

            // A pop panel goes into panelPrev under scene_temp TargetKind.panel and leaves
            // SaveState.panel and the scene alone; getPanel returns it until scene_temp is
            // cleared.
            if (pop)
            {
                SaveState.scene_temp = TargetKind.panel;
                SaveState.panelPrev = pn;
            }
            else
            {
                scene(TargetKind.panel);
                SaveState.panel = pn;
            }

            // Builds the panel's cursor from its items when the copy has none yet.
            if (pn.cursor == null)
                pn.cursor = new EditorTools.table<panel_obj>(pn.items);

            // The load voice plays from sound\panel\ under prefixs(), with pan 0.
            if (pn.load)
                PlaySound(@"panel\" + pn.loadVoice, 0);
            // The panel's own script runs before the cursor is placed. Afterwards the cursor jumps
            // to index l - 1, since l counts from 1: l = 3 selects index 2.
            await action(pn.waying);
            //循环表格属性设定初始值为1
            pn.cursor.jump((int)l - 1);
            //最初始化界面
            pn.move(0, pn.title, pn.load);
        }

        /// <summary>
        /// 获取面板实例
        /// </summary>
        public static panel getPanel()
        {
            // While scene_temp is TargetKind.panel, the popup in panelPrev is returned in place of
            // the main panel; any other kind returns SaveState.panel.
            panel h = SaveState.panel;
            //当界面栈被触发
            if (SaveState.scene_temp != TargetKind.None)
            {
                switch (SaveState.scene_temp)
                {
                    case TargetKind.panel:
                        h = SaveState.panelPrev;
                        break;
                    default:
                        break;
                }
            }
            return h;
        }
        #endregion

        #region map设置
        /// <summary>
        /// 地图音频实例清洗
        /// </summary>
        public static void map_voice_free()
        {
            // Frees each channel but keeps the entries; EnterMapAsync clears the dictionary right
            // after calling this.
            foreach (KeyValuePair<string, EditorTools.bass> it in voice3d)
            {
                voice3d[it.Key].free();
            }
        }

        /// <summary>
        /// 列表查询
        /// </summary>
        /// <typeparam name="t"></typeparam>
        /// <param name="panel">查询列表</param>
        /// <param name="waying">对每个非文件夹项执行的动作</param>
        public static void alllist<t>(List<t> panel, Action<t> waying = null) where t : every<t>
        {
            // Visits leaves depth first, recursing into folders. waying defaults to null but is
            // invoked on every non-folder item, so callers must supply it.
            foreach (t it in panel)
            {
                if (it.folder == null)
                    waying(it);
                else
                    alllist<t>(it.folder, waying);
            }
        }

        /// <summary>
        /// 查询目标类型得到数据。(搜索预制用这个)
        /// </summary>
        /// <typeparam name="t"> 目标类型 </typeparam>
        /// <param name="panel"> 要查询的列表 </param>
        /// <param name="label"> 要查询的预制label </param>
        /// <param name="waying">如果不是预制，请使用加入其他判断方法</param>
        /// <returns> 返回类型 </returns>
        public static t FindEntry<t>(List<t> panel, string label, Func<t, bool> waying = null) where t : every<t>
        {
            // Depth-first search returning the first match in list order, with folders searched
            // where they occur. Without a predicate it matches on label; with one, only the
            // predicate decides and label is not used. Example: in [A, Folder[B, C], C], searching
            // "C" returns the C inside the folder. No match returns default(t).
            t obj = default(t);

            foreach (t it in panel)
            {
                if (it.folder == null)
                {
                    if (waying == null)
                    {
                        if (it.label == label)
                        {
                            obj = it;
                            break;
                        }
                    }
                    else
                    {
                        if (waying(it))
                        {
                            obj = it;
                            break;
                        }
                    }
                }
                else
                {
                    // A folder's result ends the search only when it is non-null; otherwise the
                    // scan goes on with the next sibling.
                    obj = FindEntry<t>(it.folder, label, waying);
                    if (obj != null)
                        break;
                }
            }

            return obj;
        }

        /// <summary>
        /// 快速传送，写法和player.field差不多 
        /// </summary>
        /// <param name="label">目标地图</param>
        /// <param name="x">坐标,x</param>
        /// <param name="y">坐标,y</param>
        public static async Task EnterMapAsync(string label, int x, int y)
        {
            // After focusing the window, the map voices are freed and forgotten. A map already in
            // SaveState.maps is reused with its earlier state; otherwise a copy of the definition
            // is made and added. An unknown label returns after the voices were already cleared,
            // so the hero stays where they were.
            await focus();

            map_voice_free();
            voice3d.Clear();

            //查询是否已有存档地图，如果有则将其替换为场景地图
            bool find = false;
            foreach (GameMap it in SaveState.maps)
            {
                if (it.label == label)
                {
                    // The old map's sign audio is cleared before SaveState.map points elsewhere;
                    // the same call appears in the branch that copies a new map.
                    SaveState.map.sign_clear_bf();

                    //更换当前地图
                    SaveState.map = it;

                    //跳出循环
                    find = true;
                    break;
                }
            }

            //没有可用存档
            if (!find)
            {
                // Only definitions are searched here, so a map stays unknown if Game.maps lacks it
                // even when it was visited before under another label.
                GameMap ma = FindEntry<GameMap>(Game.maps, label);

                GameMap qr;
                if (ma != null)
                {
                    SaveState.map.sign_clear_bf();
                    qr = EditorTools.storage.copy(ma);
                }
                else
                {
                    return;
                }

                SaveState.map = qr;

                SaveState.maps.Add(qr);
            }

            //放置英雄
            SaveState.x = x;
            // The offsets start out equal to the position; the "hinder" command and WalkTo set
            // them the same way.
            SaveState.xOffset = x;
            SaveState.y = y;
            SaveState.yOffset = y;
            // place is the grid cell at the new position, and null when the map has no cell there.
            SaveState.place = SaveState.map.path[x, y];

            // matter(false) runs first; map.ac is then false during the step delay and set to true
            // once the delay returns.
            SaveState.map.matter(false);
            SaveState.map.ac = false;

            //延迟使步行成功
            await Task.Delay(SaveState.map.setSpeed());

            SaveState.map.ac = true;

            // The map's own entry script runs before the game-wide one, and each is awaited, so
            // the second sees the first one's changes.
            await action(SaveState.map.qt_waying);

            //进入地图程序预制动作执行开始
            await action(GameScripts.Game.qt_waying);
        }

        /// <summary>
        /// 打开物品背包
        /// </summary>
        public static void OpenBag(string voice, string voice1 = "bag.ogg")
        {
            // Creates a new bag, plays the opening sound, sets scene_temp to TargetKind.prop and
            // stores the voice the bag plays when it closes. voice1 also passes through no_default
            // with "bag.ogg", because the "bags" command passes its second argument as it comes.
            PropBag = new bag();
            voice1 = EditorTools.StringUtil.no_default(voice1, "bag.ogg");
            GameScripts.PlaySound(voice1);

            SaveState.scene_temp = TargetKind.prop;
            PropBag.back_voice = voice;
        }

        /// <summary>
        /// 打开装备背包
        /// </summary>
        public static void armed_bag(string voice = "", string voice1 = "")
        {
            // Same pattern as OpenBag: new bag, opening sound ("armed.ogg" by default), scene_temp
            // TargetKind.armed and the return voice.
            ArmedBag = new bag_armed();
            if (string.IsNullOrEmpty(voice1))
                GameScripts.PlaySound("armed.ogg");
            else
                GameScripts.PlaySound(voice1);

            SaveState.scene_temp = TargetKind.armed;
            ArmedBag.back_voice = voice;
        }

        /// <summary>
        /// 打开装备栏
        /// </summary>
        public static void armed_column(string voice = "", string voice1 = "")
        {
            // Same pattern for the equipment column: default "armeds.ogg", scene_temp
            // TargetKind.armeds.
            ArmedColumn = new armed_column();
            if (string.IsNullOrEmpty(voice1))
                GameScripts.PlaySound("armeds.ogg");
            else
                GameScripts.PlaySound(voice1);

            SaveState.scene_temp = TargetKind.armeds;
            ArmedColumn.back_voice = voice;
        }

        /// <summary>
        /// Rebuilt by every skillsMe call for the role it is given.
        /// </summary>
        public static bag_skill SkillBag;

        /// <summary>
        /// Defaults to the hero when no role is given. The bag is built after the opening sound
        /// starts, and scene_temp becomes TargetKind.skill.
        /// </summary>
        public static void skillsMe(roles me = null, string voice = "", string voice1 = "")
        {
            if (me == null)
                me = SaveState.me;
            if (string.IsNullOrEmpty(voice1))
                GameScripts.PlaySound("skill.ogg");
            else
                GameScripts.PlaySound(voice1);

            SkillBag = new bag_skill(me);
            SaveState.scene_temp = TargetKind.skill;
            SkillBag.back_voice = voice;
        }

        /// <summary>
        /// Unlike the bags, no new object is created: the hero's Friend list is reused, moved to 0
        /// and given the return voice.
        /// </summary>
        public static void friend_column(string voice = "", string voice1 = "")
        {
            if (string.IsNullOrEmpty(voice1))
                GameScripts.PlaySound("friend.ogg");
            else
                GameScripts.PlaySound(voice1);

            SaveState.scene_temp = TargetKind.friend;
            SaveState.me.Friend.move(0);
            SaveState.me.Friend.back_voice = voice;
        }

        /// <summary>
        /// 瞬移
        /// </summary>
        /// <param name="x">坐标x</param>
        /// <param name="y">坐标y</param>
        public static void WalkTo(double x, double y, bool foot = false)
        {
            // Coordinates are cut to int, e.g. 2.7 becomes 2. Position and offsets change
            // together, and matter gets the foot flag. SaveState.place is not reassigned here.
            SaveState.x = (int)x;
            SaveState.xOffset = (int)x;
            SaveState.y = (int)y;
            SaveState.yOffset = (int)y;
            SaveState.map.matter(foot);
        }

        /// <summary>
        /// 指定方向有路就走
        /// </summary>
        /// <param name="fx"></param>
        public static void walking(double fx)
        {
            // The double is cut to int and then cast to EditorTools.fx, so 3.9 becomes direction
            // 3.
            SaveState.map.walk((EditorTools.fx)(int)fx);
        }
        #endregion

        /// <summary>
        /// 延迟加载
        /// </summary>
        /// <param name="length">延迟时间，单位（毫秒）</param>
        public static async Task delay(int length)
        {
            // Closes the scene gate for length milliseconds. If two delays overlap, the first to
            // finish sets scene_no back to true while the other is still waiting.
            scene_no = false;
            await Task.Delay(length);
            scene_no = true;
        }

        #region 数据前处理功能
        /// <summary>
        /// 生成角色数据
        /// </summary>
        /// <param name="label">角色label</param>
        /// <returns></returns>
        public static roles role_ADD(string label)
        {
            // Reads "name.suffix": no suffix gives a fresh role from GetRole, "next" gives the
            // copy remembered in SaveState, "ini" the copy remembered in IniSettings. "remove"
            // drops the name from SaveState.roleing and returns a blank role. An empty name or
            // unknown suffix also returns a blank role.
            roles back = new roles();
            string[] parts = EditorTools.StringUtil.wbh(label, ".", 1);
            if (parts[0] != "")
                switch (parts[1])
                {
                    case "":
                        back = GetRole(parts[0]);
                        break;
                    case "next":
                        back = roling(parts[0]);
                        break;
                    case "ini":
                        back = roling_ini(parts[0]);
                        break;
                    case "remove":
                        remove<roles>(GameScripts.SaveState.roleing, parts[0]);
                        break;
                }
            return back;
        }

        /// <summary>
        /// 移除保留角色
        /// </summary>
        /// <param name="panel">保留的角色列表</param>
        /// <param name="label">要移除的角色名</param>
        public static void remove<t>(List<t> panel, string label) where t : every<t>
        {
            // Removes only the first entry with that label; later duplicates stay.
            for (int mei = 0; mei < panel.Count; mei++)
            {
                if (panel[mei].label == label)
                {
                    panel.RemoveAt(mei);
                    break;
                }
            }
        }
        /// <summary>
        /// 生成角色
        /// </summary>
        /// <param name="label">角色label</param>
        public static roles GetRole(string label)
        {
            // Copies from Game.role, which back_refresh("角色") builds, and runs birth("\t") on the
            // copy. An unknown label yields a default role that went through birth, which the "fr"
            // command skips when its label is empty.
            roles back = new roles();
            roles de = FindEntry<roles>(GameScripts.Game.role, label);
            //当没有设计这个label时使用默认参数生成角色
            if (de == null)
            {
                back.birth("\t");
                return back;
            }
            back = EditorTools.storage.copy(de);
            back.birth("\t");

            return back;
        }

        /// <summary>
        /// 将生成的角色记忆
        /// </summary>
        /// <param name="label">标签，会产生指定"label.next"从后往前读覆盖</param>
        public static roles roling(string label)
        {
            //如果是第一次访问，生成记忆表
            if (GameScripts.SaveState.roleing == null)
                GameScripts.SaveState.roleing = new List<roles>();
            //查询记忆表中是否有这个角色，有则返回
            foreach (roles it in GameScripts.SaveState.roleing)
            {
                // Returns the stored instance itself, so the "role" and "state" commands change
                // the role kept in the save.
                if (it.label == label)
                {
                    return it;
                }
            }

            //没有这个角色，则生成并加入记忆表
            roles back = GetRole(label);
            GameScripts.SaveState.roleing.Add(back);
            return back;
        }

        /// <summary>
        /// 将所有角色快速记忆，返回实体对象
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public static roles roling_ini(string label)
        {
            //如果是第一次访问，生成记忆表
            if (GameScripts.IniSettings.roleing == null)
                GameScripts.IniSettings.roleing = new List<roles>();
            //查询记忆表中是否有这个角色，有则返回
            foreach (roles it in GameScripts.IniSettings.roleing)
            {
                // Same as roling, but the cache sits in IniSettings, so SaveGame(1) does not
                // replace it.
                if (it.label == label)
                {
                    return it;
                }
            }

            //没有这个角色，则生成并加入记忆表
            roles back = GetRole(label);
            GameScripts.IniSettings.roleing.Add(back);
            return back;
        }

        /// <summary>
        /// 生成技能数据。
        /// </summary>
        /// <param name="label">label公式为【"label"~"default 1" = "num 1"】，例label~default 1=10，其中"="就是公式分割符，可以不写，例label表示label~default 1=1</param>
        public static skill skill(string label)
        {
            // Reads "label~level" and upgrades a copy of the definition by level - 1, e.g.
            // "fire~3" calls upgrade(2). The level is cut to a long first. An unknown label
            // returns a blank skill.
            string[] labels = EditorTools.StringUtil.wbh(label, "~", 1);
            label = labels[0];
            double levels = EditorTools.number.parse(labels[1]);

            skill back = new skill();
            skill original = FindEntry<skill>(GameScripts.Game.skill, label);
            if (original == null)
                return back;

            back = EditorTools.storage.copy(original);

            back.upgrade((long)levels - 1);

            return back;
        }

        /// <summary>
        /// 学会技能
        /// </summary>
        public static void skill_learn(string label)
        {
            // Acts on SaveState.ro_obj, not necessarily the hero. A label already learned is
            // ignored, while an unknown one still adds a blank skill from skill().
            foreach (skill it in SaveState.ro_obj.Skill)
            {
                //如果重复返回
                if (it.label == label)
                    return;
            }
            roles ro = SaveState.ro_obj;
            //生产并加入技能
            ro.Skill.Add(skill(label));
        }

        /// <summary>
        /// 忘记技能
        /// </summary>
        public static void skill_forget(string label)
        {
            List<skill> skill = SaveState.ro_obj.Skill;

            // The loop runs backward so RemoveAt does not skip the next entry, and every copy of
            // the label goes. Skill slots pointing at the forgotten skill are set to null.
            // Example: fire in list positions 1 and 4 and slot 0 → both removed and slot 0
            // cleared.
            for (int i = skill.Count - 1; i >= 0; i--)
            {
                if (skill[i].label == label)
                {
                    skill.RemoveAt(i);

                    //技能栏取消技能绑定
                    for (int slot = 0; slot < SaveState.ro_obj.SkillSlots.Length; slot++)
                    {
                        if (SaveState.ro_obj.SkillSlots[slot] != null && SaveState.ro_obj.SkillSlots[slot].label == label)
                            SaveState.ro_obj.SkillSlots[slot] = null;
                    }
                }
            }
        }

        /// <summary>
        /// 获得物品
        /// </summary>
        /// <param name="label">物品label</param>
        /// <param name="num">增加的数量</param>
        public static void AddProp(string label, double num)
        {
            // An owned item gets num added and plays its "give" voice unless num is 0. The
            // negative amounts from "ifp" deductions take this path too.
            foreach (ItemData it in SaveState.me.bag)
            {
                //如果存在就加入数量
                if (it.label == label)
                {
                    it.ADD(num);
                    if (num != 0)
                        PlaySound(@"prop\" + it.getVoice("give"));

                    // Returns after the first bag entry with this label, so duplicates in the bag
                    // never receive the amount.
                    return;
                }
            }

            //记忆物品
            //查找物品表中是否拥有物品，有则获得，无则返回
            //物品是必须存在数据的，如两个名字一样的物品，则只取最开始的
            ItemData ori = FindEntry<ItemData>(GameScripts.Game.props, label);
            // An unknown label is ignored. Otherwise the first definition found is copied, added
            // to the bag with many set to 0, raised by num and announced with
            // prop\<voice>\give.ogg, even when num is 0.
            if (ori == null)
                return;
            //从物品表中复制到记忆中
            ItemData value = EditorTools.storage.copy(ori);
            //将记忆中的物品加入人物表
            SaveState.me.bag.Add(value);
            //保险起见...
            value.many = 0;

            //为物品添加数量
            value.ADD(num);

            //播放音频
            PlaySound(@"prop\" + value.voice + @"\give.ogg");
        }

        /// <summary>
        /// 只是复制获得，不加入角色包裹
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ItemData prop_copy(string value)
        {
            // Reads "label~count" with count defaulting to "1", e.g. "herb~5" gives a copy with
            // many 5. The copy protects the item that GetProp returns, which may be the hero's own
            // bag entry.
            string[] prop_items = EditorTools.StringUtil.wbh(value, "~", 1);

            if (prop_items[1] == "")
                prop_items[1] = "1";

            ItemData add_prop = EditorTools.storage.copy(GameScripts.GetProp(prop_items[0]));

            add_prop.many = EditorTools.number.parse_long(prop_items[1]);

            return add_prop;
        }

        /// <summary>
        /// 在角色包裹中找物品，存在返回其位置，不存在返回-1
        /// </summary>
        public static int prop_bag_find(string label)
        {
            // Compares labels one by one and returns the first match's index.
            for (int bagi = 0; bagi < SaveState.me.bag.Count; bagi++)
            {
                if (SaveState.me.bag[bagi].label == label)
                    return bagi;
            }
            return -1;
        }

        /// <summary>
        /// 获取物品
        /// </summary>
        /// <param name="label">物品label</param>
        public static ItemData GetProp(string label)
        {
            // Returns the hero's own bag entry when there is one, else the definition object in
            // Game.props itself, else a new ItemData. Changes made to the returned object
            // therefore reach the bag or the definitions.
            foreach (ItemData it in SaveState.me.bag)
            {
                //如果存在，拿包裹内数据
                if (it.label == label)
                    return it;
            }
            //查找物品表中是否拥有物品，有则获得，无则返回
            ItemData ori = FindEntry<ItemData>(GameScripts.Game.props, label);
            if (ori == null)
                ori = new ItemData();
            return ori;
        }
        /// <summary>
        /// 生成装备
        /// </summary>
        /// <param name="label">装备label</param>
        public static armed armed(string label)
        {
            // Copies from Game.armed, which back_refresh("装备") builds, and runs birth on the copy.
            // An unknown label returns a blank armed without birth.
            armed back = new armed();

            armed ori = FindEntry<armed>(Game.armed, label);
            if (ori == null)
                return back;
            back = EditorTools.storage.copy(ori);
            back.birth();

            return back;
        }

        /// <summary>
        /// 穿戴装备
        /// </summary>
        public static void armed_ADD(string label)
        {
            // Empty labels are skipped. Any other label, even an unknown one, adds an entry and
            // plays armed\<voice>\browse.ogg for the item just added.
            if (label != "")
            {
                SaveState.me.armeds.Add(armed(label));
                GameScripts.PlaySound(@"armed\" + SaveState.me.armeds[SaveState.me.armeds.Count - 1].voice + @"\browse.ogg");
            }
        }

        /// <summary>
        /// 事件触发器用。用来判断触发器的开关
        /// </summary>
        /// <param name="varp">触发器label</param>
        /// <returns></returns>
        public static bool check(string varp)
        {
            // The save's triggers are checked first, comparing each varp through string.Format. If
            // the label is absent there but defined in the game, a copy with the game's open state
            // is added to the save, so later checks find it there. An unknown label returns false
            // from the placeholder object.
            bool back = false;

            EditorTools.triggers_obj t = new EditorTools.triggers_obj(varp, false);

            foreach (EditorTools.triggers_obj it in SaveState.triggers.varp)
            {
                if (string.Format("{0}", it.varp) == varp)
                {
                    t = it;
                    back = true;
                    break;
                }
            }

            if (!back)
            {
                foreach (EditorTools.triggers_obj it in GameScripts.Game.triggers.varp)
                {
                    if (string.Format("{0}", it.varp) == varp)
                    {
                        t = it;
                        //创建一个新的触发器
                        EditorTools.triggers_obj q = new EditorTools.triggers_obj(it.varp, it.open);
                        GameScripts.SaveState.triggers.ADD(q);
                        break;
                    }
                }
            }

            return t.open;
        }

        /// <summary>
        /// 打开触发器
        /// </summary>
        /// <param name="varp">触发器label</param>
        public static void OpenVarp(string varp)
        {
            // Delegates to SaveState.triggers, which changes the save's trigger state; check reads
            // that state before the game defaults.
            GameScripts.SaveState.triggers.open(varp);
        }

        /// <summary>
        /// 关闭触发器
        /// </summary>
        /// <param name="varp">触发器label</param>
        public static void close(string varp)
        {
            GameScripts.SaveState.triggers.close(varp);
        }

        /// <summary>
        /// 角色获得经验
        /// </summary>
        /// <param name="sp">经验值</param>
        /// <param name="ro">要获得经验的角色，为空时给自己</param>
        public static void GrantExp(double sp, string ro)
        {
            // An empty role name gives the experience to the hero with a second argument of false.
            // Otherwise every party member in me.Friend.our with that label gets it, and a name
            // that matches nobody changes nothing.
            roles me = GameScripts.SaveState.me;
            //如果没有指定角色，给自己
            if (ro == "")
                me.EXPS(sp, false);
            else
            {
                List<roles> our = me.Friend.our.Where(r => r.label == ro).ToList();
                foreach (roles it in our)
                    it.EXPS(sp);
            }
        }
        #endregion

        #region 数据后处理功能
        /// <summary>
        /// 变量，数字
        /// </summary>
        /// <param name="value">变量名</param>
        public static double GetNumberVar(string value)
        {
            // Reading a missing variable creates it with 0, and "varm" relies on that before it
            // assigns.
            double back = 0;
            if (GameScripts.SaveState.varu.ContainsKey(value))
                back = GameScripts.SaveState.varu[value];
            else
                GameScripts.SaveState.varu.Add(value, 0);
            return back;
        }

        /// <summary>
        /// 变量，文字
        /// </summary>
        /// <param name="value">变量名</param>
        public static string GetStringVar(string value)
        {
            // A missing text variable is created as "" on first read, so reads also add keys to
            // SaveState.vars.
            string back = "";
            if (SaveState.vars.ContainsKey(value))
                back = SaveState.vars[value];
            else
            {
                back = "";
                SaveState.vars.Add(value, back);
            }
            return back;
        }

        /// <summary>
        /// 值设置文本
        /// </summary>
        /// <param name="key">变量名</param>
        /// <param name="value">变量值</param>
        public static void SetStringVar(string key, string value)
        {
            // Adds or overwrites, so callers need no existence check.
            if (SaveState.vars.ContainsKey(key))
                SaveState.vars[key] = value;
            else
                SaveState.vars.Add(key, value);
        }

        /// <summary>
        /// 数字类型</br>获得文本数值
        /// </summary>
        /// <param name="value">变量名</param>
        public static string varus(string value)
        {
            // Like GetNumberVar, it creates a missing variable with 0; it returns the value
            // formatted as text.
            double back = 0;
            if (SaveState.varu.ContainsKey(value))
                back = SaveState.varu[value];
            else
                SaveState.varu.Add(value, 0);

            return string.Format("{0}", back);
        }

        /// <summary>
        /// way变量用字符串读取器
        /// </summary>
        /// <param name="text">
        /// 输入文本内容
        /// </br>${}变量
        /// </br>*{}数字变量  平台字符片功能，例*{love}+10（love变量之前必须保存过，不然只会当文本直接前置运算，新版支持<var.love+10>）
        /// </br>$*{}字符变量
        /// </br>^{}字符变量，但在输出音频这类输出媒体附加的话筒音标。这地方的变量不能改变，如果用$*，则是改变且不附加。
        /// </br>#{domain.label.[attr]}#专辑字符串</param>
        public static string ReplaceVarp(string text)
        {
            return GameScripts.replace(text);
        }

        /// <summary>
        /// 将文本中的变量与数值呈现。未处理公式结果
        /// <para>
        /// eg:.s=bgm,#;--sound#bgm;
        /// </para>
        /// </summary>
        /// <param name="result">
        /// 输入文本内容
        /// 变量参考example，由于神之眼工程特性，这个方法中不处理方法输出
        /// </param>
        /// <param name="temp">换元符为空</param>
        /// <returns>处理好的文本</returns>
        public static string ResolveVarValue(string result, EditorTools.dicts<string, string> temp = null, roles me = null, roles you = null, skill sk = null, armed ar = null)
        {
            // Receives the text inside one <...> marker, e.g. "var.gold.2". re[0] is the keyword
            // and re[1] to re[4] are its arguments. pattern is the part obtain yields after the
            // first "." and goes whole to lookups like check or GetProp. An unknown keyword is
            // wrapped back in <> so the text stays visible.
            string[] re = EditorTools.StringUtil.wbh(result, ".", 10);
            string one = re[1];
            string two = re[2];
            string three = re[3];
            string four = re[4];

            string pattern = EditorTools.StringUtil.obtain(result, ".")[1];

            switch (re[0])
            {
                case "event":
                    // The bool is turned into lowercase text by replacing T and F, so "True"
                    // becomes "true" and "False" becomes "false".
                    result = string.Format("{0}", GameScripts.check(pattern));
                    result = result.Replace("T", "t");
                    result = result.Replace("F", "f");
                    break;
                case "bgm":
                    result = SaveState.bgm;
                    break;
                case "bjy":
                    result = SaveState.bjy;
                    break;
                case "btq":
                    result = SaveState.btq;
                    break;
                case "ro":
                    result = SaveState.ro_obj.label;
                    break;
                case "label":
                    result = SaveState.me.label;
                    break;
                case "name":
                    result = SaveState.me.name;
                    break;
                case "brief":
                    result = SaveState.me.brief;
                    break;
                case "lv":
                    result = string.Format("{0}", SaveState.me.lv);
                    break;
                case "exp":
                    // Numeric stats are cut to long, so hp 12.9 reads as "12".
                    result = string.Format("{0}", (long)SaveState.me.exp);
                    break;
                case "mexp":
                    result = string.Format("{0}", (long)SaveState.me.MEXP);
                    break;
                case "hp":
                    result = string.Format("{0}", (long)SaveState.me.hp);
                    break;
                case "mhp":
                    result = string.Format("{0}", (long)SaveState.me.MaxHp);
                    break;
                case "mp":
                    result = string.Format("{0}", (long)SaveState.me.mp);
                    break;
                case "mmp":
                    result = string.Format("{0}", (long)SaveState.me.MaxMp);
                    break;
                case "atk":
                    result = string.Format("{0}", (long)SaveState.me.atk);
                    break;
                case "def":
                    result = string.Format("{0}", (long)SaveState.me.def);
                    break;
                case "speed":
                    result = string.Format("{0}", SaveState.me.speed);
                    break;
                case "x":
                    result = string.Format("{0}", SaveState.x);
                    break;
                case "xx":
                    // "xx" and "yy" come from the current cell, while "x" and "y" come from
                    // SaveState's own position.
                    result = string.Format("{0}", SaveState.place.x);
                    break;
                case "y":
                    result = string.Format("{0}", SaveState.y);
                    break;
                case "yy":
                    result = string.Format("{0}", SaveState.place.y);
                    break;
                case "panel":
                    result = SaveState.panel.name;
                    break;
                case "pn":
                    result = SaveState.panel.ResolveVar(pattern, ".");
                    break;
                case "map":
                    result = var_value.ResolveMap(pattern);
                    break;
                case "prop":
                    result = string.Format("{0}", GameScripts.GetProp(pattern).many);
                    break;
                case "bag":
                    result = var_value.ResolveBag(pattern, ".", false);
                    break;
                case "write":
                    // An empty prompt title falls back to a default. three is parsed to a long and
                    // cut to int before it reaches the input dialog.
                    if (two == "")
                        two = "请输入";
                    result = EditorTools.window.write(one, two, (int)EditorTools.number.parse_long(three));
                    break;
                case "combo":
                    three = EditorTools.StringUtil.no_default(three, "请选择");
                    result = EditorTools.window.combo(one, two, "+", three);
                    break;
                case "fopen":
                    result = EditorTools.window.open() ?? "";
                    break;
                case "scene":
                    // A scene of TargetKind.None is reported as "plot", the value PlayPlotAsync
                    // sets.
                    result = string.Format("{0}", SaveState.scene);
                    //场景为空时读取为plot
                    if (SaveState.scene == TargetKind.None)
                        result = "plot";
                    break;
                case "scenepop":
                    result = string.Format("{0}", SaveState.scene_temp);
                    break;
                case "role":
                    result = var_value.ResolveRole(pattern);
                    break;
                case "now":
                    result = string.Format("{0}", EditorTools.now.lunar(pattern));
                    break;
                case "choose":
                    if (two == "")
                        two = "选中";
                    if (three == "")
                        three = "未选中";
                    result = EditorTools.total.getSel(EditorTools.StringUtil.tf(one), two, three);
                    break;
                case "mapl":
                    // Says whether a map with this label has been visited, i.e. exists in
                    // SaveState.maps. Unlike "event", the text stays "True" or "False"; the "if"
                    // command lowercases those words itself.
                    result = string.Format("{0}", false);

                    foreach (GameMap it in GameScripts.SaveState.maps)
                    {
                        if (it.label == pattern)
                        {
                            result = string.Format("{0}", true);
                            break;
                        }
                    }
                    break;
                //读uh
                case "uh":
                    result = string.Format("{0}", IniSettings.uh_tts);
                    break;
                //读时间轴
                case "story":
                    result = string.Format("{0}", IniSettings.story_if);
                    break;
                //换元读取
                case "temp":
                    // temp may be null when this is called outside action; a new empty dictionary
                    // is made so the lookup has something to read.
                    if (temp == null)
                        temp = new EditorTools.dicts<string, string>("");
                    result = temp[pattern];
                    break;
                //处理键盘
                case "keydown":
                    Keys ey = EditorTools.simple.change(pattern);
                    result = string.Format("{0}", keyclass.get_key(ey));
                    break;
                case "path":
                    result = string.Format("{0}", EditorTools.StringUtil.fileExists(pattern));
                    break;
                case "paths":
                    result = string.Format("{0}", EditorTools.StringUtil.filesExists(pattern));
                    break;
                case "get":
                    result = var_value.getSet(pattern);
                    break;
                case "ini":
                    result = var_value.iniValue(pattern, ".", false);
                    break;
                case "mo":
                    result = var_value.map_use(pattern, ".", false);
                    break;
                case "limit":
                    // All three arguments go through number.parse before limit gets them.
                    double l_min = EditorTools.number.parse(two);
                    double l_Max = EditorTools.number.parse(three);
                    result = string.Format("{0}", EditorTools.number.limit(EditorTools.number.parse(one), l_min, l_Max));
                    break;
                // varus creates the variable if missing. A second argument of -1 prints the raw
                // value, 0 uses the "f0" format (3.6 gives "4"), and any other value rounds to
                // that many places with three passed to number.round, then prints with "f0" too
                // when four is set.
                case "var":
                    //使用文本来查变量数字并变为数字数据
                    double value = EditorTools.number.parse(varus(one));
                    if (EditorTools.number.parse(two) == -1)
                    {
                        result = string.Format("{0}", value);
                    }
                    else if (EditorTools.number.parse(two) == 0)
                    {
                        result = value.ToString("f0");
                    }
                    else
                    {
                        //保留小数位
                        value = EditorTools.number.round(value, EditorTools.number.parse_long(two), EditorTools.StringUtil.tf(three));
                        result = string.Format("{0}", value);
                        //是否取整输出
                        if (EditorTools.StringUtil.tf(four))
                            result = string.Format("{0}", value.ToString("f0"));
                    }
                    break;
                case "vars":
                    result = GetStringVar(pattern);
                    break;
                //读计时器
                case "clock":
                    result = var_value.get_timers(pattern, ".", false);
                    break;
                default:
                    // Unknown keywords come back with their markers, so text like "<b>" passes
                    // through unchanged.
                    result = "<" + result + ">";
                    break;
            }

            return result;
        }

        /// <summary>
        /// 文本变量读取器
        /// </summary>
        public static string replace(string result, EditorTools.dicts<string, string> temp = null, roles me = null, roles you = null, skill sk = null, armed ar = null)
        {
            //保险起见，先递归，再解嵌
            result = EditorTools.StringUtil.recursion(result, "<", ">", (v) =>
            {
                // Nested markers are resolved first through recursion, then the remaining ones
                // through braced. Both use ResolveVarValue with the same temp and role context.
                return ResolveVarValue(v, temp, me, you, sk, ar);
            });

            result = EditorTools.StringUtil.braced(result, (v) =>
            {
                return ResolveVarValue(v, temp, me, you, sk, ar);
            }, "<", ">");

            // sjs and wbs run after substitution, so they see the resolved values and not the
            // markers.
            result = EditorTools.StringUtil.sjs(result, ",", '[', ']');
            result = EditorTools.StringUtil.wbs(result, "【", "】", ",");
            return result;
        }
        #endregion

        #region 游戏周期
        public static Form form1()
        {
            return Form1.fw;
        }

        /// <summary>
        /// 窗口聚焦工具
        /// </summary>
        public static async Task focus()
        {
            // When Form1.fw lacks focus, it takes focus and then waits 100 ms through delay(),
            // which also closes the scene gate for that time. PlayPlotAsync, panel and
            // EnterMapAsync start with this.
            if (!Form1.fw.Focused)
            {
                Form1.fw.Focus();
                await GameScripts.delay(100);
            }
        }

        /// <summary>
        /// 终结游戏
        /// </summary>
        public static void dispose()
        {
            // Shutdown order: free every audio channel, release codeFunc, minimize, delete the
            // unpacked audio and temp archive, dispose the forms, then exit. Environment.Exit(0)
            // ends the process at once after Application.Exit, so nothing after this call runs.
            sound.free();
            music.free();
            loop.free();
            dubbing.free();
            weather.free();
            sound3d.free();
            foreach (EditorTools.bass it in voice3d.Values)
                it.free();
            new EditorTools.bass().free();

            EditorTools.codeFunc.dispose();

            Form1.fw.WindowState = FormWindowState.Minimized;
            // Removing cache means audio unpacked from the archive does not stay on disk after
            // exit.
            if (Directory.Exists(cache))
                Directory.Delete(cache, true);
            if (File.Exists(@"data\voice.dat.temp"))
                File.Delete(@"data\voice.dat.temp");
            if (BackgroundForm != null)
                BackgroundForm.Dispose();
            //关闭fc
            FuncForm.Dispose();
            Application.Exit();
            Environment.Exit(0);

        }
        #endregion

        #region 时间管理员
        public static void StartClock(string label, int length, string[] waying)
        {
            // Labels stay unique in SaveState.time: a clock with the same label is stopped and
            // replaced in place, otherwise the new clock is appended.
            clock ti = new clock(label, length, waying, null);
            for (int i = 0; i < SaveState.time.Count; i++)
            {
                if (SaveState.time[i].label == label)
                {
                    SaveState.time[i].stop();
                    SaveState.time[i] = ti;
                    return;
                }
            }
            SaveState.time.Add(ti);
        }

        public static void time_pause(string label)
        {
            // Pauses every clock with the label; StartClock keeps labels unique, so this is
            // normally one.
            foreach (clock it in SaveState.time)
            {
                if (it.label == label)
                    it.stop();
            }
        }

        public static void time_next(string label)
        {
            // Calls next on every clock with the label, the same matching as time_pause.
            foreach (clock it in SaveState.time)
            {
                if (it.label == label)
                    it.next();
            }
        }

        /// <summary>
        /// 播放3D音频
        /// </summary>
        /// <param name="path"></param>
        /// <param name="value1">起始位置</param>
        /// <param name="value2">目标位置</param>
        public static void PlayPanSound(string path, double value1, double value2)
        {
            //双耳计算
            value1 -= value2;
            // The pan is source minus listener: value1 3 and value2 5 give -2. Channels are cached
            // in SaveState.voice3d by full path, so a repeat call replays the same channel with
            // the new pan. This dictionary is separate from the static voice3d that FadeAllSounds
            // and map_voice_free touch.
            if (SaveState.voice3d.ContainsKey(path))
            {
                SaveState.voice3d[path].setPan(value1);
                SaveState.voice3d[path].play();
            }
            else
            {
                EditorTools.bass bs = new EditorTools.bass(path);
                SaveState.voice3d.Add(path, bs);
                SaveState.voice3d[path].setPan(value1);
                SaveState.voice3d[path].play();
            }
        }

        /// <summary>二维坐标音频</summary>
        /// <param name="value">音频偏移位置</param>
        public static void Play3DAt(string path, double value)
        {
            // The prefix is added before the path becomes the key. The pan is the distance from
            // the hero's x, and the unadjusted value is kept in paned so bxy_refresh can recompute
            // it. Example: value 10 at x 7 pans 3; after moving to x 12, the refresh pans -2.
            path = prefixs() + path;

            if (SaveState.sound3d == null)
                SaveState.sound3d = new Dictionary<string, EditorTools.bass>();
            double paned = value;

            value -= SaveState.x;

            if (SaveState.sound3d.ContainsKey(path))
            {
                SaveState.sound3d[path].setPan(value);
                SaveState.sound3d[path].play();
                SaveState.sound3d[path].paned = paned;
            }
            else
            {
                EditorTools.bass bs = new EditorTools.bass(path);
                SaveState.sound3d.Add(path, bs);
                SaveState.sound3d[path].setPan(value);
                SaveState.sound3d[path].play();
                SaveState.sound3d[path].paned = paned;
            }
        }
        /// <summary>二维坐标音频刷新坐标</summary>
        public static void bxy_refresh()
        {
            if (SaveState.sound3d == null)
                SaveState.sound3d = new Dictionary<string, EditorTools.bass>();

            // The entries are copied to a list first, because removing from a Dictionary while
            // enumerating it throws.
            List<KeyValuePair<string, EditorTools.bass>> groups = SaveState.sound3d.ToList();

            for (int indxs = groups.Count - 1; indxs >= 0; indxs--)
            {
                // Finished channels are freed and removed; the ones left are re-panned from paned
                // against the hero's current x.
                if (SaveState.sound3d[groups[indxs].Key].finish())
                {
                    //释放实例
                    groups[indxs].Value.free();
                    //移除字典位置
                    SaveState.sound3d.Remove(groups[indxs].Key);
                }
            }

            foreach (EditorTools.bass it in SaveState.sound3d.Values)
            {
                it.setPan(it.paned - SaveState.x);
            }
        }

        /// <summary>
        /// 移除某个计时器
        /// </summary>
        /// <param name="label"></param>
        public static void time_remove(string label)
        {
            // Stops the clock before removing it, so it cannot fire after leaving the list; only
            // the first match goes.
            for (int i = 0; i < SaveState.time.Count; i++)
            {
                clock it = SaveState.time[i];
                if (it.label == label)
                {
                    it.stop();
                    SaveState.time.RemoveAt(i);
                    break;
                }
            }
        }
        /// <summary>
        /// 清空计时器
        /// </summary>
        public static void time_clear()
        {
            // SaveGame(1) relies on this to stop the old session's clocks before the loaded ones
            // start.
            foreach (clock it in SaveState.time)
            {
                it.stop();
            }
            SaveState.time.Clear();
        }
        #endregion

        #region way
        /// <summary>
        /// Fire-and-forget entry: the caller cannot wait for the script or see its result.
        /// </summary>
        public static async void funcs(string[] Ways, string symbol = "\t")
        {
            await action(Ways, symbol);
        }

        /// <summary>
        /// way解析公式方法体
        /// </summary>
        /// <param name="code">程序预制程序型字符</param>
        /// <param name="symbol">程序预制程序型字符#分割</param>
        public static async void action(string code, string symbol = "#", string symbol1 = "\t")
        {
            // The code text is split into lines on symbol ("#" by default), and each line's fields
            // are split by symbol1 (a tab by default).
            await action(EditorTools.StringUtil.wbh(code, symbol), symbol1);
        }

        /// <summary>
        /// Runs script lines in order. Each line is logged raw, resolved with replace, and split
        /// into a command word (obj[0]) with resolved text arguments s1–s10 and numeric d1–d10.
        /// Returns true when the lines run out or when a branch ends the script early; "dispose"
        /// and "run" return false. Branch scripts are split on "|" and run with "$" as their field
        /// separator.
        /// </summary>
        public static async Task<bool> action(string[] Ways, string symbol = "\t", EditorTools.dicts<string, string> temp = null, roles me = null, roles you = null, skill sk = null, armed ar = null)
        {
            bool back = false;

            // A null script counts as finished successfully.
            if (Ways == null)
            {
                back = true;
                return back;
            }

            //当换元符(临时变量)为空时，创建换元符
            if (temp == null)
                temp = new EditorTools.dicts<string, string>("");

            foreach (string it in Ways)
            {
                // The journal records the line before substitution, which is what the "log"
                // command shows.
                if (it != "")
                    GameScripts.journal.Add(it);

                // Variables are resolved with the caller's context, so lines run from a skill or
                // equipment script can use it.
                string line = replace(it, temp, me, you, sk, ar);

                // key is the resolved line with the command removed; "ini", "mo", "map", "pl",
                // "pn", "bag" and "sign" hand it to their own parsers.
                string key = EditorTools.StringUtil.obtain(line, symbol)[1];

                EditorTools.ArgSplitter obj = new EditorTools.ArgSplitter(line, symbol ?? "");

                // code is built from the raw line, so branch texts in code[2] and code[3] stay
                // unresolved until their nested action runs them.
                string[] code = EditorTools.StringUtil.wbh(it, symbol, 10);

                string[] parts = EditorTools.StringUtil.obtain(line, symbol);
                // daimas holds the separate fields after the command; "prop" reads each one as
                // "label~count".
                string[] daimas = EditorTools.StringUtil.wbh(parts[1], symbol);

                string s1 = obj[1];
                string s2 = obj[2];
                string s3 = obj[3];
                string s4 = obj[4];

                string s5 = obj[5];
                string s6 = obj[6];
                string s7 = obj[7];
                string s8 = obj[8];
                string s9 = obj[9];
                string s10 = obj[10];

                // Each argument goes through replace again before parsing, e.g. "walk\t3\t4" gives
                // d1 = 3 and d2 = 4.
                double d1 = EditorTools.number.parse(GameScripts.replace(s1));
                double d2 = EditorTools.number.parse(GameScripts.replace(s2));
                double d3 = EditorTools.number.parse(GameScripts.replace(s3));
                double d4 = EditorTools.number.parse(GameScripts.replace(s4));

                double d5 = EditorTools.number.parse(GameScripts.replace(s5));

                double d6 = EditorTools.number.parse(GameScripts.replace(s6));
                double d7 = EditorTools.number.parse(GameScripts.replace(s7));
                double d8 = EditorTools.number.parse(GameScripts.replace(s8));
                double d9 = EditorTools.number.parse(GameScripts.replace(s9));
                double d10 = EditorTools.number.parse(GameScripts.replace(s10));

                switch (obj[0])
                {
                    // Replaces the whole save with a new one, map, hero and variables included.
                    case "birth":
                        GameScripts.SaveState = new saves();
                        break;
                    // Runs s2 when the trigger is on and s3 when it is off. If the chosen branch
                    // is non-empty, the rest of this script is skipped and true is returned.
                    case "event":
                        if (GameScripts.check(s1))
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(s2, "|", 0), "$", temp, me, you, sk, ar);
                            if (s2 != "")
                            {
                                back = true;
                                return back;
                            }
                        }
                        else
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(s3, "|", 0), "$", temp, me, you, sk, ar);
                            if (s3 != "")
                            {
                                back = true;
                                return back;
                            }
                        }
                        break;
                    // Same shape as "event", testing the current cell with place.check; these
                    // nested calls do not receive temp or the role context.
                    case "map.event":
                        if (GameScripts.SaveState.place.check((int)EditorTools.number.parse(s1)))
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(s2, "|", 0), "$");
                            if (s2 != "")
                            {
                                back = true;
                                return back;
                            }
                        }
                        else
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(s3, "|", 0), "$");
                            if (s3 != "")
                            {
                                back = true;
                                return back;
                            }
                        }
                        break;
                    case "map.op":
                        // The number is cut to int before the current cell's open or close
                        // receives it.
                        GameScripts.SaveState.place.open((int)d1);
                        break;
                    case "map.cl":
                        GameScripts.SaveState.place.close((int)d1);
                        break;
                    // The path is normalized and started; any failure is swallowed, and the error
                    // box appears only when StringUtil.tf(s2) returns true.
                    case "start":
                        try
                        {
                            s1 = EditorTools.StringUtil.path(s1);
                            Process.Start(s1);
                        }
                        catch (Exception)
                        {
                            if (EditorTools.StringUtil.tf(s2))
                                EditorTools.window.error("填入的地址不正确。", "错误");
                        }
                        break;
                    case "open":
                        GameScripts.OpenVarp(s1);
                        break;
                    case "close":
                        GameScripts.close(s1);
                        break;
                    case "dispose":
                        // Shuts the program down and stops the script with false.
                        GameScripts.dispose();
                        return back;
                    case "tts":
                        // Speaks s1, then plays sound\plot\<s2> through PlaySound on the shared
                        // effect channel.
                        GameScripts.SpeakText(s1 ?? "");
                        GameScripts.PlaySound(@"plot\" + s2);
                        break;
                    case "copy":
                        EditorTools.total.copy(s1);
                        break;
                    case "set":
                        {
                            // Receives the raw fields from the third one on, not the resolved s2
                            // and beyond.
                            var_value.getSet(s1, code.Skip(2).ToList());
                        }
                        break;
                    case "ini":
                        // The remainder is resolved again with this script's context before
                        // iniValue parses it.
                        key = GameScripts.replace(key, temp, me, you, sk, ar);
                        var_value.iniValue(key, symbol ?? "", true);
                        break;
                    case "mo":
                        var_value.map_use(key, symbol ?? "", true);
                        break;
                    case "settts":
                        EditorTools.tts.setVoice(s1);
                        break;
                    case "setuh":
                        EditorTools.total.tf(ref GameScripts.IniSettings.uh_tts);
                        break;
                    case "setstory":
                        EditorTools.total.tf(ref GameScripts.IniSettings.story_if);
                        break;
                    case "rule":
                        s2 = EditorTools.StringUtil.no_default(s2, "提示");
                        // The two branch scripts go to the dialog as callbacks and run only when
                        // the dialog calls them.
                        EditorTools.window.rule(s1, s2,
                            async delegate () { await GameScripts.action(EditorTools.StringUtil.wbh(s3, "|", 0), "$"); },
                            async delegate () { await GameScripts.action(EditorTools.StringUtil.wbh(s4, "|", 0), "$"); }
                            );
                        break;
                    case "show":
                        //大小朗读前置完成
                        s1 = EditorTools.StringUtil.regular(s1);
                        s1 = GameScripts.replace(s1);
                        s2 = GameScripts.replace(s2);
                        if (s2 == "")
                            s2 = "提示";
                        EditorTools.window.show(s1, s2);
                        break;
                    case "back":
                        GameScripts.SaveState.scene_temp = TargetKind.None;
                        break;
                    case "pop":
                        // A show popup already open blocks a new one. The previous scene_temp is
                        // kept in show.scene, the "so.dat" cue plays, the option list goes to
                        // position 0 and the popup text is spoken.
                        if (GameScripts.SaveState.scene_temp == TargetKind.show)
                            break;
                        string[] ops = null;
                        // Options exist only when the third field is non-empty; otherwise ops
                        // stays null.
                        if (s3 != "")
                            ops = EditorTools.StringUtil.wbh(obj[3], "|", 0);
                        GameScripts.SaveState.show = new Show(s1,
                        EditorTools.StringUtil.wbh(obj[2], "|", 0), ops);
                        GameScripts.SaveState.show.scene = GameScripts.SaveState.scene_temp;
                        GameScripts.SaveState.scene_temp = TargetKind.show;
                        GameScripts.bf_play(@"so.dat");
                        GameScripts.SaveState.show.po.move(0);
                        GameScripts.SpeakText(GameScripts.SaveState.show.say);
                        break;
                    case "error":
                        s1 = EditorTools.StringUtil.regular(s1);
                        s1 = GameScripts.replace(s1);
                        s2 = GameScripts.replace(s2);
                        if (s2 == "")
                            s2 = "错误";
                        EditorTools.window.error(s1, s2);
                        break;
                    case "draw":
                        GameScripts.picture(s1);
                        break;
                    case "free":
                        // d1 is the threshold; 0 leaves freeAdd to use the configured or built-in
                        // default.
                        await GameScripts.freeAdd(d1);
                        break;
                    case "say":
                        GameScripts.PlayDubbing(s1);
                        break;
                    case "bf":
                        // s1 is the path, d2 the pan, d3 the pitch, and StringUtil.tf(s4) chooses
                        // a file from the folder.
                        GameScripts.PlaySound(s1, d2, d3, EditorTools.StringUtil.tf(s4));
                        break;
                    case "bfh":
                        // A private channel, so this sound does not cut off the shared effect.
                        // With StringUtil.tf(s3), the scene gate stays closed until the sound
                        // ends.
                        EditorTools.bass bfh = new EditorTools.bass();

                        bfh.bf(GameScripts.prefixs() + "sound\\" + s1);

                        if (EditorTools.StringUtil.tf(s3))
                            GameScripts.scene_close();

                        // When playback reaches its length, the s2 script runs, the gate reopens
                        // if it was closed, and the channel is freed.
                        bfh.callBack(bfh.length(), async delegate ()
                        {
                            //播放结束后执行脚本
                            await GameScripts.action(EditorTools.StringUtil.wbh(s2, "|", 0), "$");
                            if (EditorTools.StringUtil.tf(s3))
                                GameScripts.scene_open();
                            await Task.Delay(1);
                            bfh.free();
                        });
                        break;
                    case "bgm":
                        GameScripts.bgm(s1);
                        break;
                    case "bjy":
                        GameScripts.PlayLoopOrDefault(s1);
                        break;
                    case "bd":
                        GameScripts.PlayBackgroundSound(s1, d2);
                        break;
                    case "3df":
                        GameScripts.sound3d.birth(GameScripts.prefixs() + "sound\\" + s1);
                        GameScripts.sound3d.setPan(d2);

                        // The volume defaults to 10 when the third field is empty, and the pitch
                        // is d4 divided by 100, so 150 gives 1.5.
                        if (s3 == "")
                            d3 = 10;
                        GameScripts.sound3d.setVolume(d3);
                        GameScripts.sound3d.tone(d4 / 100);
                        GameScripts.sound3d.play();
                        break;
                    case "3d":
                        GameScripts.sound3d.bf(GameScripts.prefixs() + "sound\\" + s1);
                        // z3d receives d4, d5, d2 and d3 cut to int, in that order, with a final
                        // 2.
                        GameScripts.sound3d.z3d((int)d4, (int)d5, (int)d2, (int)d3, 2);
                        break;
                    case "ebb":
                        GameScripts.FadeAllSounds((int)d1);
                        break;
                    case "fin":
                        if (s2 == "")
                            d2 = 1;
                        GameScripts.FadeInAllSounds((int)d1, d2);
                        break;
                    case "plot":
                        // The plot starts when the trigger in s2 is on or when no trigger is
                        // given, after a 3 ms gate delay.
                        if (GameScripts.check(s2) || s2 == "")
                        {
                            await GameScripts.delay(3);
                            await GameScripts.PlayPlotAsync(s1);
                        }
                        break;
                    case "panel":
                        // Panel positions count from 1, so 0 or an empty field selects the first
                        // entry.
                        if (d2 == 0)
                            d2 = 1;
                        GameScripts.panel(s1, d2);
                        break;
                    case "panelpop":
                        if (d2 == 0)
                            d2 = 1;
                        GameScripts.panel(s1, d2, true);
                        break;
                    case "panelf":
                        // Does nothing with an empty history. Otherwise the name from back_list
                        // goes to a normal open, which pushes the current name again.
                        if (GameScripts.SaveState.panelNames.Count == 0)
                            break;
                        GameScripts.panel(EditorTools.StringUtil.back_list<string>(GameScripts.SaveState.panelNames), 1);
                        break;
                    case "map":
                        var_value.setMap(key, symbol ?? "");
                        break;
                    case "qt":
                        // The coordinates go through number.math, not parse, before being cut to
                        // int.
                        await GameScripts.EnterMapAsync(s1, (int)EditorTools.number.math(s2),
                            (int)EditorTools.number.math(s3));
                        break;
                    case "walk":
                        GameScripts.WalkTo(d1, d2, EditorTools.StringUtil.tf(s3));
                        break;
                    case "situ":
                        GameScripts.SaveState.map.matter(true);
                        break;
                    case "walking":
                        GameScripts.SaveState.map.footing((EditorTools.fx)(int)d1);
                        break;
                    case "pl":
                        GameScripts.SaveState.plot.func(key, symbol);
                        break;
                    case "pn":
                        GameScripts.getPanel().func(key, symbol);
                        break;
                    case "enter":
                        GameScripts.SaveState.map.enter();
                        break;
                    case "go":
                        // Directions are split on "+"; a wait falls only between steps. The wait
                        // is d2 ms if given, else the map step time plus 1. Example: "2+2+4" takes
                        // three steps with two waits.
                        string[] dirs = EditorTools.StringUtil.wbh(s1, "+", 0);

                        for (int i = 0; i < dirs.Length; i++)
                        {
                            GameScripts.walking(EditorTools.number.parse(dirs[i]));
                            if (i < dirs.Length - 1)
                            {
                                //有指定间隔时按间隔等待，否则按地图步速等待
                                if (d2 != 0)
                                    await GameScripts.delay((int)d2);
                                else
                                    await GameScripts.delay(GameScripts.SaveState.map.setSpeed() + 1);
                            }
                        }
                        break;
                    case "hinder":
                        // Sets the offsets back to the current position, the same values
                        // EnterMapAsync and WalkTo set.
                        GameScripts.SaveState.xOffset = GameScripts.SaveState.x;
                        GameScripts.SaveState.yOffset = GameScripts.SaveState.y;
                        break;
                    case "scene":
                        // Enum.Parse is case-sensitive here and throws for a name that is not in
                        // TargetKind.
                        GameScripts.scene((TargetKind)Enum.Parse(typeof(TargetKind), s1));
                        break;
                    case "ft":
                        GameScripts.scene(TargetKind.map);
                        if (s1 == "")
                            s1 = "map.ogg";
                        GameScripts.PlaySound(s1);
                        break;
                    case "run":
                        // Goes back to the scene that was active before the fight and ends this
                        // script with false.
                        if (GameScripts.FightRound.scene != TargetKind.None)
                        {
                            GameScripts.scene(GameScripts.FightRound.scene);
                        }
                        return back;
                    case "fr":
                        // A new fight is set up only outside the front scene. The hero is marked
                        // Self, every party member Other, and those with war set join with skill
                        // cooldowns from skill_cd(-1). Extra allies come from s2 and enemies from
                        // s1, both "+"-separated, with ".next" using the remembered role.
                        if (GameScripts.SaveState.scene != TargetKind.Front)
                        {
                            List<roles> our = new List<roles>();
                            //将我方放进去
                            our.Add(GameScripts.SaveState.me);
                            GameScripts.SaveState.me.our = TargetKind.Self;
                            {
                                foreach (roles mate in GameScripts.SaveState.me.Friend.our)
                                {
                                    mate.our = TargetKind.Other;
                                    if (mate.war)
                                    {
                                        our.Add(mate);
                                        //战斗开始有CD
                                        mate.skill_cd(-1);
                                    }
                                }
                            }

                            //加入指定的我方角色
                            string[] allies = EditorTools.StringUtil.wbh(s2, "+", 0);
                            for (int fri = 0; fri < allies.Length; fri++)
                            {
                                string ally = allies[fri];
                                // "name.next" reuses the remembered role. Any other form,
                                // including its suffix, goes whole to GetRole, and blank roles
                                // with empty labels are not added.
                                string[] allyParts = EditorTools.StringUtil.wbh(ally, ".", 1);

                                if (allyParts[0] != "")
                                {
                                    roles fighter;
                                    switch (allyParts[1])
                                    {
                                        case "next":
                                            fighter = GameScripts.roling(allyParts[0]);
                                            fighter.RestoreAllToFull();
                                            if (!string.IsNullOrEmpty(fighter.label))
                                                our.Add(fighter);
                                            //增加CD
                                            fighter.skill_cd(-1);
                                            break;
                                        default:
                                            fighter = GameScripts.GetRole(ally);
                                            fighter.RestoreAllToFull();
                                            if (!string.IsNullOrEmpty(fighter.label))
                                                our.Add(fighter);
                                            //增加CD
                                            fighter.skill_cd(-1);
                                            break;
                                    }
                                }
                            }

                            //加入敌方角色
                            List<roles> your = new List<roles>();

                            string[] enemies = EditorTools.StringUtil.wbh(s1, "+", 0);
                            for (int fri = 0; fri < enemies.Length; fri++)
                            {
                                string enemy = enemies[fri];
                                string[] enemyParts = EditorTools.StringUtil.wbh(enemy, ".", 1);

                                if (enemyParts[0] != "")
                                {
                                    roles fighter;
                                    switch (enemyParts[1])
                                    {
                                        case "next":
                                            fighter = GameScripts.roling(enemyParts[0]);
                                            if (!string.IsNullOrEmpty(fighter.label))
                                                your.Add(fighter);
                                            fighter.skill_cd(-1);
                                            break;
                                        default:
                                            fighter = GameScripts.GetRole(enemy);
                                            if (!string.IsNullOrEmpty(fighter.label))
                                                your.Add(fighter);
                                            fighter.skill_cd(-1);
                                            break;
                                    }
                                }
                            }

                            foreach (roles mate in your)
                                mate.RestoreAllToFull();

                            // The previous scene is recorded after the round is created and before
                            // the switch, so "run" can return to it.
                            GameScripts.FightRound = new fight_round(our, your);

                            GameScripts.FightRound.scene = GameScripts.SaveState.scene;
                            GameScripts.scene(TargetKind.Front);

                            GameScripts.PlaySound(@"fight\fight.ogg");
                            // d3 sets the round's exp; round scripts are split on "`" and the fail
                            // script on "|".
                            GameScripts.FightRound.exp = d3;

                            GameScripts.SaveState.fighting = true;
                            if (s4 != "")
                                GameScripts.FightRound.round_waying = EditorTools.StringUtil.wbh(s4, "`", 0);
                            GameScripts.FightRound.fail = EditorTools.StringUtil.wbh(s5, "|", 0);
                        }
                        // The phase is set even when a fight already runs, so the command can also
                        // restart the current fight's phase.
                        GameScripts.FightRound.Phase = fight_round.FightState.fight;
                        break;
                    case "frshow":
                        // 1 sets only our side, 2 only the enemy side, 0 both, from
                        // StringUtil.tf(s2).
                        if (d1 == 0)
                        {
                            GameScripts.FightRound.show_your = EditorTools.StringUtil.tf(s2);
                            GameScripts.FightRound.show_our = EditorTools.StringUtil.tf(s2);
                        }
                        else if (d1 == 1)
                        {
                            GameScripts.FightRound.show_our = EditorTools.StringUtil.tf(s2);
                        }
                        else if (d1 == 2)
                        {
                            GameScripts.FightRound.show_your = EditorTools.StringUtil.tf(s2);
                        }
                        break;
                    case "die":
                        await GameScripts.action(GameScripts.Game.fail);
                        break;
                    case "wins":
                        // Uses the raw line cut at its first tab, so the win scripts are
                        // unresolved and split on "@" whatever separator this script uses.
                        GameScripts.FightRound.wins = EditorTools.StringUtil.wbh(it.Split(new char[] { '\t' }, 2)[1], "@", 0);
                        break;
                    case "fail":
                        GameScripts.FightRound.fail = EditorTools.StringUtil.wbh(obj[1], "|", 0);
                        break;
                    case "round":
                        if (obj[1] != "")
                            GameScripts.FightRound.round_waying = EditorTools.StringUtil.wbh(obj[1], "`", 0);
                        break;
                    case "sleep":
                        await GameScripts.delay((int)d1);
                        break;
                    // Every field after the command is one equipment label.
                    case "armed":
                        //用来添加装备
                        for (int daimi = 1; daimi < obj.Length; daimi++)
                        {
                            GameScripts.armed_ADD(obj[daimi]);
                        }
                        break;
                    case "prop":
                        //用来添加道具
                        foreach (string entry in daimas)
                        {
                            if (entry != "")
                            {
                                string[] goods = EditorTools.StringUtil.wbh(entry, "~", 1);
                                //获得物品数量
                                long many = EditorTools.number.parse_long(goods[1]);
                                if (!EditorTools.number.tryParse(goods[1]))
                                    many = 1;
                                GameScripts.AddProp(goods[0], many);
                            }
                        }
                        break;
                    case "if":
                        // Markers are resolved without role context, double quotes become single
                        // quotes and True/False are lowercased before Compare. Example:
                        // "if\t<var.gold> > 10\tshow$rich\tshow$poor".
                        s1 = EditorTools.StringUtil.replace(s1, '<', '>', delegate (string cs)
                        {
                            return GameScripts.ResolveVarValue(cs, temp, null, null, null, null);
                        });

                        s1 = s1.Replace("\"", "'");

                        s1 = s1.Replace("True", "true");

                        s1 = s1.Replace("False", "false");

                        if (EditorTools.codeFunc.Compare(s1))
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(code[2], "|", 0), "$", temp, me, you, sk, ar);
                        }
                        else
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(code[3], "|", 0), "$", temp, me, you, sk, ar);
                        }
                        break;
                    case "bag":
                        var_value.ResolveBag(key, symbol ?? "", true);
                        break;
                    case "ifp":
                        bool add = true;
                        // Every "label~count" in s1 must be met, or the check fails at the first
                        // shortfall. On success the items are taken unless StringUtil.tf(s4)
                        // returns true; the count is cut to long, so 1.5 removes 1. The success
                        // branch runs next, otherwise the failure branch.
                        foreach (string item1 in EditorTools.StringUtil.wbh(s1, "+", 0))
                        {
                            string[] goods = EditorTools.StringUtil.wbh(item1, "~", 1);
                            double num = EditorTools.number.parse(goods[1]);

                            if (GameScripts.GetProp(goods[0]).many < num)
                            {
                                add = false;
                                break;
                            }
                        }

                        //有
                        if (add)
                        {
                            //扣除指定物品
                            if (!EditorTools.StringUtil.tf(s4))
                            {
                                foreach (string item2 in EditorTools.StringUtil.wbh(s1, "+", 0))
                                {
                                    string[] goods = EditorTools.StringUtil.wbh(item2, "~", 1);
                                    double num = EditorTools.number.parse(goods[1]);
                                    GameScripts.AddProp(goods[0], -(long)num);
                                }
                            }
                            await GameScripts.action(EditorTools.StringUtil.wbh(code[2], "|", 0), "$", temp, me, you, sk, ar);
                        }
                        //没有
                        else
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(code[3], "|", 0), "$", temp, me, you, sk, ar);
                        }
                        break;
                    case "ifz":
                        // Evaluated like "if", but a non-empty chosen branch also ends this script
                        // with true; an empty branch lets the script go on.
                        s1 = EditorTools.StringUtil.replace(s1, '<', '>', delegate (string cs)
                        {
                            return GameScripts.ResolveVarValue(cs, temp, null, null, null, null);
                        });

                        s1 = s1.Replace("\"", "'");

                        s1 = s1.Replace("True", "true");

                        s1 = s1.Replace("False", "false");

                        if (EditorTools.codeFunc.Compare(s1))
                        {
                            if (code[2] != "")
                            {
                                await GameScripts.action(EditorTools.StringUtil.wbh(code[2], "|", 0), "$", temp, me, you, sk, ar);
                                back = true;
                                return back;
                            }
                        }
                        else if (code[3] != "")
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(code[3], "|", 0), "$", temp, me, you, sk, ar);
                            back = true;
                            return back;
                        }
                        break;
                    case "save":
                        GameScripts.SaveGame();
                        break;
                    case "load":
                        // The scene gate closes while the save loads on a pool thread. Without a
                        // save file, the s1 fallback runs and the script ends with true.
                        GameScripts.scene_close();
                        bool loadReturn = false;
                        await Task.Run(async () =>
                        {
                            if (!GameScripts.SaveGame(1))
                            {
                                await GameScripts.action(EditorTools.StringUtil.wbh(s1, "|", 0), "$");
                                loadReturn = true;
                            }
                            GameScripts.scene_open();
                        });
                        GameScripts.scene_open();
                        if (loadReturn)
                        {
                            back = true;
                            return back;
                        }
                        break;
                    case "read":
                        // With s1, an unreachable URL runs the s2 fallback and ends the script.
                        // Otherwise the external data is loaded and swapped with Game, only when
                        // no swap is active. An empty s1 swaps the original back and clears gms.
                        if (s1 != "")
                        {
                            //网络地址不可用时执行备用脚本
                            if (EditorTools.StringUtil.url(s1))
                            {
                                if (!await EditorTools.StringUtil.url_bool(s1))
                                {
                                    await GameScripts.action(EditorTools.StringUtil.wbh(s2, "|", 0), "$");
                                    back = true;
                                    return back;
                                }
                            }

                            //读取外部游戏数据，并与当前游戏数据交换
                            if (GameScripts.gms == null)
                            {
                                GameScripts.gms = await EditorTools.storage.load<game>(s1, "");
                                EditorTools.total.swap<game>(ref GameScripts.Game, ref GameScripts.gms);
                            }
                        }
                        else if (GameScripts.gms != null)
                        {
                            //还原原本的游戏数据
                            EditorTools.total.swap<game>(ref GameScripts.gms, ref GameScripts.Game);
                            GameScripts.gms = null;
                        }
                        break;
                    case "bags":
                        GameScripts.OpenBag(s1, s2);
                        break;
                    case "armeds":
                        GameScripts.armed_bag(s1, s2);
                        break;
                    case "iarmed":
                        GameScripts.armed_column(s1, s2);
                        break;
                    case "skills":
                        GameScripts.skillsMe(null, s1, s2);
                        break;
                    case "friends":
                        GameScripts.friend_column(s1, s2);
                        break;
                    case "me":
                        // me and you exist only when the script runs with that context, e.g. from
                        // "way"; otherwise the line does nothing.
                        if (me != null)
                            me.setvalue(s1);
                        break;
                    case "you":
                        if (you != null)
                            you.setvalue(s1);
                        break;
                    case "role":
                        // Goes through roling, so the change sticks to the role kept in
                        // SaveState.roleing.
                        GameScripts.roling(s1).setvalue(s2);
                        break;
                    case "ro":
                        GameScripts.SaveState.ro_obj.setvalue(s1);
                        break;
                    case "state":
                        GameScripts.roling(s1).state.setvalue(s2);
                        break;
                    case "ro.state":
                        GameScripts.SaveState.ro_obj.state.setvalue(s1);
                        break;
                    case "ro-":
                        GameScripts.role_ADD(s1 + ".remove");
                        break;
                    case "name":
                        GameScripts.SaveState.me.name = s1;
                        break;
                    case "brief":
                        GameScripts.SaveState.me.brief = s1;
                        break;
                    case "exp":
                        GameScripts.GrantExp(EditorTools.number.parse(s1), s2);
                        break;
                    case "hp":
                        // The amount goes through number.math on s1, while the neighbouring stat
                        // commands use d1.
                        GameScripts.SaveState.ro_obj.AddHp(EditorTools.number.math(s1));
                        break;
                    case "hpm":
                        // The hero and every party member get full HP; "mpm" does the same for MP
                        // with AddMp of each role's MaxMp.
                        GameScripts.SaveState.me.HealHpToFull();
                        foreach (roles mate in GameScripts.SaveState.me.Friend.our)
                        {
                            mate.HealHpToFull();
                        }
                        break;
                    case "hpa":
                        GameScripts.SaveState.ro_obj.AddMaxHp(d1);
                        break;
                    case "mpa":
                        GameScripts.SaveState.ro_obj.AddMaxMp(d1);
                        break;
                    case "mpm":
                        GameScripts.SaveState.me.AddMp(GameScripts.SaveState.me.MaxMp);
                        foreach (roles mate in GameScripts.SaveState.me.Friend.our)
                        {
                            mate.AddMp(mate.MaxMp);
                        }
                        break;
                    case "mp":
                        GameScripts.SaveState.ro_obj.AddMp(d1);
                        break;
                    case "skill":
                        GameScripts.skill_learn(s1);
                        break;
                    case "skill-":
                        GameScripts.skill_forget(s1);
                        break;
                    case "hero":
                        // The old hero is marked Other, the new one is built by role_ADD (so
                        // suffixes like ".next" work), becomes ro_obj, is marked Self and gets
                        // full HP and MP.
                        GameScripts.SaveState.me.our = TargetKind.Other;
                        GameScripts.SaveState.me = GameScripts.role_ADD(s1);
                        GameScripts.SaveState.ro_obj = GameScripts.SaveState.me;
                        GameScripts.SaveState.me.our = TargetKind.Self;

                        GameScripts.SaveState.me.HealHpToFull();
                        GameScripts.SaveState.me.RestoreMpToFull();
                        break;
                    case "friend":
                        // "" or "+" adds the party member with s3, "-" removes them; any other
                        // value does nothing.
                        switch (s2)
                        {
                            case "":
                            case "+":
                                GameScripts.SaveState.me.Friend.ADD(s1, s3);
                                break;
                            case "-":
                                GameScripts.SaveState.me.Friend.remove(s1);
                                break;
                        }
                        break;
                    case "title":
                        Form1.fw.Text = s1;
                        break;
                    case "atk":
                        GameScripts.SaveState.ro_obj.AddAttack(d1);
                        break;
                    case "def":
                        GameScripts.SaveState.ro_obj.AddDefense(d1);
                        break;
                    case "atkd":
                        GameScripts.SaveState.ro_obj.SetAttack(d1);
                        break;
                    case "defd":
                        GameScripts.SaveState.ro_obj.SetDefense(d1);
                        break;
                    case "hpd":
                        GameScripts.SaveState.ro_obj.SetHp(d1);
                        break;
                    case "mhpd":
                        GameScripts.SaveState.ro_obj.SetMaxHp(d1);
                        break;
                    case "mpd":
                        GameScripts.SaveState.ro_obj.SetMp(d1);
                        break;
                    case "mmpd":
                        GameScripts.SaveState.ro_obj.SetMaxMp(d1);
                        break;
                    case "speed":
                        GameScripts.SaveState.me.speed = d1;
                        break;
                    case "ys":
                        // Waits without touching scene_no, unlike "sleep", which goes through
                        // delay().
                        await Task.Delay((int)EditorTools.number.math(s1));
                        break;
                    case "temp":
                        if (temp == null)
                            temp = new EditorTools.dicts<string, string>("");
                        // The value becomes readable by later lines as <temp.name>, because
                        // replace receives this same temp.
                        temp[s1] = s2;
                        break;
                    case "ymd":
                        if (temp == null)
                            temp = new EditorTools.dicts<string, string>("");

                        int year = (int)d1, month = (int)d2, day = (int)d3;

                        // The date goes through EditorTools.now.ymd, and the resulting year, month
                        // and day are written back into temp.
                        DateTime now = EditorTools.now.ymd(year, month, day);
                        day = now.Day;
                        month = now.Month;
                        year = now.Year;

                        temp["year"] = string.Format("{0}", year);
                        temp["month"] = string.Format("{0}", month);
                        temp["day"] = string.Format("{0}", day);
                        break;
                    case "var":
                        // Stores number.math of s2, creating the variable when needed.
                        if (GameScripts.SaveState.varu.ContainsKey(s1))
                            GameScripts.SaveState.varu[s1] = EditorTools.number.math(s2);
                        else
                            GameScripts.SaveState.varu.Add(s1, EditorTools.number.math(s2));
                        break;
                    case "var.clear":
                        GameScripts.SaveState.varu.Clear();
                        GameScripts.SaveState.vars.Clear();
                        break;
                    case "varx":
                        if (s3 == "")
                            s3 = "请输入";
                        // The typed text goes through number.math before it is stored.
                        if (GameScripts.SaveState.varu.ContainsKey(s1))
                            GameScripts.SaveState.varu[s1] = EditorTools.number.math(EditorTools.window.write(s2, s3, -1));
                        else
                            GameScripts.SaveState.varu.Add(s1, EditorTools.number.math(EditorTools.window.write(s2, s3, -1)));
                        break;
                    case "varm":
                        // GetNumberVar creates a missing variable first. The value and s2 are then
                        // joined as text: gold 10 with "+5" passes "10+5" to number.math.
                        double v1 = GameScripts.GetNumberVar(s1);
                        GameScripts.SaveState.varu[s1] = EditorTools.number.math(string.Format("{0}{1}", v1, s2));
                        break;
                    case "math":
                        // s2 is resolved once more, so expressions built from markers get fully
                        // substituted.
                        s2 = GameScripts.replace(s2);
                        GameScripts.SaveState.varu[s1] = EditorTools.number.math(s2);
                        break;
                    case "vars":
                        GameScripts.SetStringVar(s1, s2);
                        break;
                    case "varsx":
                        if (s3 == "")
                            s3 = "请输入";
                        GameScripts.SetStringVar(s1, EditorTools.window.write(s2, s3, -1));
                        break;
                    case "vara":
                        // Appends to the text variable, starting from "" when it was missing.
                        GameScripts.SetStringVar(s1, GameScripts.GetStringVar(s1) + s2);
                        break;
                    case "frf":
                        GameScripts.scene(TargetKind.Front);
                        GameScripts.PlaySound(@"back.ogg");
                        break;
                    case "qfr":
                        // Resets the fight state; a later "run" then finds TargetKind.None and
                        // does not change the scene.
                        GameScripts.FightRound = new fight_round();
                        break;
                    case "rand":
                        // The rest of the line, with newlines removed, is split on the separator,
                        // empty choices are dropped, and one chosen through EditorTools.rand.sj
                        // runs as a "|"/"$" script.
                        List<string> rands = EditorTools.StringUtil.wbh(EditorTools.StringUtil.obtain(it.Replace("\n", ""), symbol)[1], symbol, 0).ToList();
                        for (int randi = rands.Count - 1; randi >= 0; randi--)
                        {
                            if (string.IsNullOrEmpty(rands[randi]))
                                rands.RemoveAt(randi);
                        }

                        string[] sj = rands.ToArray();

                        await GameScripts.action(EditorTools.StringUtil.wbh(sj[EditorTools.rand.sj(0, sj.Length - 1)], "|", 0), "$");
                        break;
                    case "rands":
                        // Choices are split on "@", and the chosen one is split on "&" and run
                        // with the default tab separator.
                        List<string> randss = EditorTools.StringUtil.wbh(EditorTools.StringUtil.obtain(it.Replace("\n", ""), symbol)[1], "@", 0).ToList();
                        for (int randsi = randss.Count - 1; randsi >= 0; randsi--)
                        {
                            if (string.IsNullOrEmpty(randss[randsi]))
                                randss.RemoveAt(randsi);
                        }

                        string[] sjs = randss.ToArray();

                        await GameScripts.action(EditorTools.StringUtil.wbh(sjs[EditorTools.rand.sj(0, sjs.Length - 1)], "&", 0));
                        break;
                    case "odds":
                        // d1 and 100 go to EditorTools.rand.jl, whose result picks the success or
                        // failure branch.
                        if (EditorTools.rand.jl(d1, 100))
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(code[2], "|", 0), "$", temp, me, you, sk, ar);
                        }
                        else
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(code[3], "|", 0), "$", temp, me, you, sk, ar);
                        }
                        break;
                    case "clock":
                        // The timer script is the fourth raw field split on "|", and d2 cut to int
                        // is the length.
                        GameScripts.StartClock(s1, (int)d2,
                            EditorTools.StringUtil.wbh(EditorTools.StringUtil.wbh(it, symbol, 0)[3], "|", 0));
                        break;
                    case "clock.pause":
                        GameScripts.time_pause(s1);
                        break;
                    case "clock.next":
                        GameScripts.time_next(s1);
                        break;
                    case "clock.remove":
                        GameScripts.time_remove(s1);
                        break;
                    case "clock.clear":
                        GameScripts.time_clear();
                        break;
                    case "way":
                        // An unknown method name is skipped. Otherwise the raw fields from the
                        // third on become its arguments, and it runs with this script's context.
                        method way = GameScripts.FindEntry<method>(GameScripts.Game.pm, s1);
                        if (way == null)
                            break;
                        way.call(code.Skip(2).ToArray());
                        await way.use(temp, me, you, sk, ar);
                        break;
                    case "bgms":
                        // Pins the track for later "bgm" calls and plays it at once; "bjys" and
                        // "btqs" pin the other layers the same way.
                        GameScripts.SaveState.bgms = s1;
                        GameScripts.PlayBgm(s1);
                        break;
                    case "bjys":
                        GameScripts.SaveState.bjys = s1;
                        GameScripts.PlayLoop(s1);
                        break;
                    case "btq":
                        GameScripts.PlayWeatherOrDefault(s1);
                        break;
                    case "btqs":
                        GameScripts.SaveState.btqs = s1;
                        GameScripts.PlayWeatherOrDefault(s1);
                        break;
                    case "py":
                        // The prefix and "sound\" are added here, since PlayPanSound uses the path
                        // as given.
                        GameScripts.PlayPanSound(GameScripts.prefixs() + @"sound\" + s1, d2, d3);
                        break;
                    case "bpy":
                        GameScripts.PlayMovingSoundAsync(s1, (int)d2, (int)d3, (int)d4);
                        break;
                    case "bxy":
                        // Only "sound\" is added here, because Play3DAt prepends prefixs() itself;
                        // the position goes through number.math.
                        GameScripts.Play3DAt(@"sound\" + s1, EditorTools.number.math(s2));
                        break;
                    case "lv":
                        GameScripts.SaveState.me.upgrade(d1);
                        break;
                    case "gc":
                        GameScripts.gc();
                        break;
                    case "test":
                        // Integer division by 1024 twice reports whole megabytes, so 1.9 MB shows
                        // as 1.
                        Process process = Process.GetCurrentProcess();
                        EditorTools.window.writes(new List<string>
                        {
                            string.Format("物理内存使用：{0}mb",process.WorkingSet / 1024 / 1024),
                            string.Format("虚拟内存使用：{0}mb",process.VirtualMemorySize64 / 1024 / 1024),
                            string.Format("私有内存大小：{0}mb",process.PrivateMemorySize64 / 1024 / 1024),
                        }.ToArray(), "请输入");
                        break;
                    case "refresh":
                        //加载地图
                        GameScripts.mapRefresh(GameScripts.Game.maps);
                        //加载物品
                        GameScripts.propRefresh();
                        break;
                    case "log":
                        // 0 shows the journal, 1 saves it to data\log.dat, 2 shows the file saved
                        // before.
                        if (d1 == 0)
                        {
                            EditorTools.window.writes(GameScripts.journal.ToArray(), "日志输出");
                        }
                        else if (d1 == 1)
                        {
                            EditorTools.storage.save(@"data\log.dat", GameScripts.journal.ToArray());
                        }
                        else if (d1 == 2)
                        {
                            EditorTools.window.writes(EditorTools.storage.read<string[]>(@"data\log.dat"), "日志读取");
                        }
                        break;
                    case "voicelock":
                        await GameScripts.voice_lock(EditorTools.StringUtil.tf(s1));
                        break;
                    case "voiceopen":
                        GameScripts.voice_open();
                        break;
                    case "story":
                        // A new story is built for the current scene and jumped to its cursor's
                        // count.
                        GameScripts.CurrentStory = new story_plot(GameScripts.SaveState.scene);
                        GameScripts.CurrentStory.jump(GameScripts.CurrentStory.Cursor.count);
                        break;
                    case "sign":
                        var_value.getSign(key, symbol, true);
                        break;
                    case "mockkey":
                        // d1 is cut to int and cast to Keys, then sent to Form1.fw as if the key
                        // were pressed.
                        Form1.fw.use_key((Keys)(int)d1);
                        break;
                    case "for":
                        // Runs the raw body in code[3] once per count, with temp[s1] going 1, 2,
                        // 3… Since fori < d2 is compared as a double, d2 = 2.5 gives three passes.
                        for (double fori = 0; fori < d2; fori++)
                        {
                            temp[s1] = string.Format("{0}", fori + 1);
                            await GameScripts.action(EditorTools.StringUtil.wbh(code[3], "|", 0), "$", temp, me, you, sk, ar);
                        }
                        break;
                }
            }
            // Reaching the end of the lines counts as a normal finish.
            back = true;
            return back;
        }
        #endregion
        #endregion
    }
}

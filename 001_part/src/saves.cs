/*
 * Serializable save state of one game in progress: player role, party, current plot, panels, maps,
 * position, inventory, variables, timers and sounds. Other code reads and writes it through
 * GameScripts.SaveState. plot_obj.Use sets plotSay and story_plot and reads plot,
 * plot_default_voice and plotRoll, while panel.ResolveVar chooses panel or panelPrev by
 * scene_temp.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    [Serializable]
    public class saves
    {
        public string speed;

        /// <summary>
        /// The player role starts with scene Team and our Self.
        /// </summary>
        public roles me = new roles
        {
            scene = TargetKind.Team,
            our = TargetKind.Self
        };

        public friend friends = new friend();

        public PlotScript plot = new PlotScript();

        public string label;

        public string plot_default_voice = "";

        public TargetKind scene_temp;

        private TargetKind _scene;

        public panel panel = new panel("");

        /// <summary>
        /// panel.ResolveVar reads this in place of panel when scene_temp is panel.
        /// </summary>
        public panel panelPrev = new panel("");

        public List<string> panelNames = new List<string>();

        public GameMap map = new GameMap();

        public List<GameMap> maps = new List<GameMap>();

        public roles ro_obj;

        public trigger triggers = new trigger();

        public bool fighting;

        public int _x;

        public int xOffset;

        public int y;

        public int yOffset;

        public List<ItemData> bag = new List<ItemData>();

        /// <summary>
        /// Fixed at ten slots.
        /// </summary>
        public ItemData[] props = new ItemData[10];

        public Dictionary<string, double> varu = new Dictionary<string, double>();

        public Dictionary<string, string> vars = new Dictionary<string, string>();

        public List<clock> time = new List<clock>();

        public fx face;

        public map_obj place;

        public List<roles> roleing = new List<roles>();

        public Show show;

        public Dictionary<string, bass> voice3d = new Dictionary<string, bass>();

        public Dictionary<string, bass> sound3d = new Dictionary<string, bass>();

        /// <summary>
        /// Each entry holds text, voice, bgm, background and dubbing, in the order plot_obj.Use
        /// adds them.
        /// </summary>
        public List<Tuple<string, string, string, string, string>> story_plot = new List<Tuple<string, string, string, string, string>>();

        public string[] _fail;

        public string[] _dispose;

        public string plotSay = "";

        public string bgm = "";

        public string bgms = "";

        public string bjy = "";

        public string bjys = "";

        public string btq = "";

        public string btqs = "";

        public string plotRoll;

        public bool[] map_range = new bool[2];

        public byte[] bytes;

        public TargetKind scene
        {
            get
            {
                return _scene;
            }
            set
            {
                _scene = value;
            }
        }

        /// <summary>
        /// Only x calls bxy_refresh when set; writing y, the offsets or _x directly does not.
        /// </summary>
        public int x
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
                GameScripts.bxy_refresh();
            }
        }

        /// <summary>
        /// A null _fail falls back to GameScripts.Game.fail on the first read and keeps that array
        /// reference, so a later reassignment of Game.fail is not seen. Setting this to null makes
        /// the next read fall back again.
        /// </summary>
        public string[] fail
        {
            get
            {
                if (_fail == null)
                {
                    _fail = GameScripts.Game.fail;
                }
                return _fail;
            }
            set
            {
                _fail = value;
            }
        }

        /// <summary>
        /// Same lazy fallback as fail, taken from GameScripts.Game.dispose.
        /// </summary>
        public string[] dispose
        {
            get
            {
                if (_dispose == null)
                {
                    _dispose = GameScripts.Game.dispose;
                }
                return _dispose;
            }
            set
            {
                _dispose = value;
            }
        }
    }
}

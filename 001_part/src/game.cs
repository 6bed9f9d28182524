/*
 * Serializable data containers. game holds the editable project: the props, skill, armed and role
 * lists, raw text copies, panels, plots, maps, triggers, procedures and key bindings. inis holds
 * project settings, and iniGame holds player settings. Because they carry [Serializable], every
 * field is written and read as part of the object graph, including nested dicts, trigger and
 * dictkey objects.
 */
using EditorTools;
using System;
using System.Collections.Generic;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 项目数据：编辑器编辑、游戏读取的全部列表（data\game.dat）
    /// </summary>
    [Serializable]
    public class game
    {
        public bool voice_lock;
        public string password = "";
        /// <summary>
        /// 由发布数据（gameData.dat）读取
        /// </summary>
        public bool player;
        public List<ItemData> props = new List<ItemData>();
        public List<skill> skill = new List<skill>();
        public List<armed> armed = new List<armed>();
        /// <summary>
        /// role holds roles objects, while the roles field further down holds StringUtil entries;
        /// the two names differ by one letter.
        /// </summary>
        public List<roles> role = new List<roles>();
        /// <summary>
        /// 其他版本的原始文本数据（back_refresh）
        /// </summary>
        public List<StringUtil> skills = new List<StringUtil>();
        public List<StringUtil> armeds = new List<StringUtil>();
        public List<StringUtil> roles = new List<StringUtil>();
        public List<panel> panels = new List<panel>();
        public List<PlotScript> plots = new List<PlotScript>();
        public List<GameMap> maps = new List<GameMap>();
        public trigger triggers = new trigger();
        public List<method> pm = new List<method>();
        /// <summary>
        /// These arrays start with one empty string rather than empty, so a fresh project has one
        /// blank line in each.
        /// </summary>
        public string[] fail = { "" };
        public string[] dispose = { "" };
        public string[] qt_waying = { "" };
        /// <summary>
        /// The three dictkey fields have no initializer, so a new game has null binding tables
        /// until something assigns them.
        /// </summary>
        public dictkey map_key;
        public dictkey plotKey;
        public dictkey panelKey;
        public string plotRoll = "";
        public string mapVoiceRange = "";
    }

    /// <summary>
    /// 项目设置（data\game.ini）
    /// </summary>
    [Serializable]
    public class inis
    {
        public string label = "";
        public string title = "";
        public string password = "";
        public string speed = "";
        public bool mapKey = true;
        public bool panelKey = true;
        public bool plotKey = true;
    }

    /// <summary>
    /// 玩家设置（data\ini.dat）
    /// </summary>
    [Serializable]
    public class iniGame
    {
        /// <summary>
        /// A missing key reads as 100 for volume and false for events, because dicts returns its
        /// constructor default and does not store it.
        /// </summary>
        public dicts<string, int> volume = new dicts<string, int>(100);
        public dicts<string, bool> events = new dicts<string, bool>(false);
        public double freeMany;
        public bool uh_tts = true;
        public bool story_if = true;
        public bool otc;
        public List<roles> roleing = new List<roles>();
    }
}

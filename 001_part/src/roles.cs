/*
 * Holds one game role's stats, equipment, skills, status effects and bag, and moves them to and
 * from a list of "key=value" text lines. birth parses those lines (from _data, or from the role's
 * own data snapshot) into fields. The data getter writes the current fields back into the same key
 * format. Combat code drives the role through AddHp/AddMp, effect once per turn, skill_choice and
 * skill_cd. Experience flows through EXPS into upgrade, which raises levels and stats. HP changes
 * also play voice sounds and, for the player's own side, run a fail script through GameScripts
 * when HP drops below 1.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace 流光游戏编辑器
{
    /// <summary>
    /// Serializable, so every field below must itself be serializable for a role to be saved whole.
    /// </summary>
    [Serializable]
    public class roles : every<roles>
    {
        public bool war;
        public TargetKind scene;
        public TargetKind our;
        public String HpText = "50/50";
        /// <summary>
        /// n1 holds the first number from the "hp" line and n2 the base maximum; the current value
        /// lives in hp, and MaxHp adds equipment on top of n2.
        /// </summary>
        private EditorTools.number _hp = new EditorTools.number(10, 10);

        /// <summary>
        /// Each line is "key=value" in the form birth reads back; skills become "label~lv" and
        /// props and equipment labels are joined with tabs, matching birth's default separator. The
        /// setter only stores _data for a later birth call and does not change the fields.
        /// </summary>
        public String[] data
        {
            get
            {
                return new string[] {
                    "name="+name,
                    "brief="+brief,
                    "voice="+voice,
                    "lv="+lv,
                    "exp="+exp,
                    "hp="+HpText,
                    "mp="+MpText,
                    "atk="+AttackText,
                    "def="+defs,
                    "speed="+speed,
                    "skill="+string.Join("\t", Skill.Select(k=>$"{k.label}~{k.lv}")),
                    "prop="+string.Join("\t",prop),
                    "armed="+string.Join("\t", armed.Values.Select(ar=>ar.label))
                };
            }
            set
            {
                _data = value;
            }
        }
        public double hp = 10;

        public String MpText = "0/0";
        private EditorTools.number _mp = new EditorTools.number(10,10);

        public double HpBonus = 1;

        public double mp = 10;

        public double MpBonus = 1;

        public String AttackText = "2";
        private double _atk = 1;
        public double AttackBonus = 1;

        public String defs = "1";
        private double _def = 0;
        public double defo = 1;

        public double _speed = 1;
        public double exp_temp = 0;
        private double _exp=0;



        public bool MpKeep;


        public double exp
        {
            get
            {
                return _exp;
            }
            set
            {
                value = EditorTools.number.limit(value, 0);
                _exp = value;
            }
        }
        /// <summary>
        /// Experience needed for the next level, e.g. lv 5 gives 5*1*50 = 250, and lv 30 gives
        /// 30*2*50 = 3000.
        /// </summary>
        public double MEXP
        {
            get
            {
                return lv * math_lv()*50;
            }
        }
        public double MaxHp
        {
            get
            {
                return _hp.n2 + armed_value("hp");
            }
        }
        public double MaxMp
        {
            get
            {
                return _mp.n2 + armed_value("mp");
            }
        }
        public double atk
        {
            get
            {
                return _atk + armed_value("atk");
            }
        }
        public double def
        {
            get
            {
                return _def + armed_value("def");
            }
        }

        public double speed
        {
            get
            {
                // A zero speed is read as 1 and stored, so callers never get 0 from this property.
                if (_speed==0)
                {
                    _speed = 1;
                }
                return _speed;
            }
            set
            {
                _speed = value;
            }
        }

        public skill state = new skill();
        public List<skill> Skill = new List<skill>();
        public skill[] SkillSlots = new skill[6];

        public List<armed> armeds = new List<armed>();
        /// <summary>
        /// Five fixed equipment slots; armed_value, Describe and birth's "armed" case all address
        /// them by these keys.
        /// </summary>
        public Dictionary<string, armed> armed = new Dictionary<string, armed>() { 
        { "arms",new armed()},
        { "hat",new armed()},
        { "clothes",new armed()},
        { "shoes",new armed()},
        { "pearl",new armed()},
        };
        public String[] prop = new String[] { "" };
        public friend Friend=new friend();
        public List<ItemData> bag = new List<ItemData>();
        public ItemData[] props = new ItemData[10];




        /// <summary>
        /// Sums one stat over the five slots; any unknown key gives 0. For "mp", a role whose base
        /// maximum MP (_mp.n2) is 0 gets no MP from equipment either.
        /// </summary>
        public double armed_value(String value)
        {
            var sum = 0D;
            switch (value)
            {
                case "hp":
                    sum = armed.Sum(k => k.Value.hp);
                    break;
                case "mp":
                    if (_mp.n2 == 0)
                    {
                        break;
                    }
                    sum = armed.Sum(k => k.Value.mp);
                    break;
                case "atk":
                    sum = armed.Sum(k => k.Value.atk);
                    break;
                case "def":
                    sum = armed.Sum(k => k.Value.def);
                    break;
            }
            return sum;
        }
        /// <summary>
        /// AddHp(0) re-applies the 0..MaxHp limit and runs the death and hurt-sound checks against
        /// the new value.
        /// </summary>
        public void SetHp(double value)
        {
            hp = value;
            AddHp(0);
        }

        public void SetMaxHp(double value)
        {
            _hp.n2 = value;
            AddHp(0);
        }
        public void SetMp(double value)
        {
            mp = value;
            AddMp(0);
        }
        public void SetMaxMp(double value)
        {
            _mp.n2 = value;
            AddMp(0);
        }
        public void RestoreAllToFull()
        {
            HealHpToFull();
            RestoreMpToFull();
        }
        public void HealHpToFull()
        {
            AddHp(MaxHp);
        }
        public String getVoice(String folder)
        {
            return get_Voice("role", folder);
        }
        public String getBrowse()
        {
            return get_browse("role");
        }
        /// <summary>
        /// async void, so callers do not wait for the fail script. The value is passed through
        /// limit with 0 and MaxHp, so HealHpToFull (adding MaxHp) lands exactly on MaxHp.
        /// </summary>
        public async void AddHp(double num)
        {
            var tempHP = hp;
            hp += num;
            hp = EditorTools.number.limit(hp, 0, MaxHp);
            if (hp < 1)
            {
                // The death voice is positional during a fight and a plain sound otherwise.
                if (GameScripts.SaveState.fighting)
                {
                    GameScripts.Play3DSoundForRole("role\\" + getVoice("die"), this);
                }
                else
                {
                    GameScripts.PlaySound("role\\" + getVoice("die"));
                }
                if (our == TargetKind.Self)
                {
                    // A round-specific fail script, split on "$", takes priority over the
                    // save-wide one, which is split on tabs. After it runs it is replaced by an
                    // empty entry, so a later death in the same state falls back to the save-wide
                    // script.
                    if (GameScripts.FightRound.fail == null || String.Join("", GameScripts.FightRound.fail) == "")
                    {
                        if (GameScripts.SaveState.fail != null)
                        {
                           await GameScripts.action(GameScripts.SaveState.fail, "\t");
                        }
                    }
                    else
                    {
                        await GameScripts.action(GameScripts.FightRound.fail, "$");
                        GameScripts.FightRound.fail = new string[] { "" };
                        GameScripts.SaveState.ro_obj = GameScripts.SaveState.me;
                    }
                    // Only the player's own roles return here; other roles still reach the hurt
                    // check below.
                    return;
                }

            }
            // The hurt voice plays only when HP actually fell, did not reach exactly 0, and the
            // change was smaller than MaxHp.
            if (hp < tempHP && hp != 0 && num < MaxHp)
            {
                if (GameScripts.SaveState.fighting)
                {
                    GameScripts.Play3DSoundForRole("role\\" + getVoice("call"), this);
                }
                else
                {
                    GameScripts.PlaySound($@"role\{getVoice("call")}");
                }
            }
        }
        public void RestoreMpToFull()
        {
            AddMp(MaxMp);
        }
        public void AddMaxHp(double value)
        {
            _hp.n2 = _hp.n2 + value;
        }
        public void AddMaxMp(double value)
        {
            _mp.n2 = _mp.n2 + value;
        }
        public void AddMp(double num)
        {
            mp += num;
            mp = EditorTools.number.limit(mp, 0, MaxMp);
        }
        /// <summary>
        /// Per-turn tick. In each status pair, n1 is the amount applied and n2 is the remaining
        /// count. Skill cooldowns and MP regeneration (5% of MaxMp) come first. Each effect with a
        /// sound then waits 50 ms so the sounds are spaced out. Example: poison n1=3, n2=2 costs 3
        /// HP on each of the next two ticks.
        /// </summary>
        public async Task effect()
        {
            AddMp(MaxMp * 0.05);
            skill_cd();
            // Defense clears its amount one tick after the count reaches 0, whereas atks clears in
            // the same tick its count hits 0.
            if (state.Defense.n2 == 0)
            {
                state.Defense.n1 = 0;
            }
            if (state.Defense.n2 != 0)
            {
                state.Defense.n2 -= 1;
            }
            if (state.poison.n2 != 0)
            {
                AddHp(-state.poison.n1);
                state.poison.n2 -= 1;
               new skill().PlaySound("poison.ogg", this);
               await Task.Delay(50);
            }
            if (state.ArmorPierce.n2 != 0)
            {
                AddMp(-state.ArmorPierce.n1);
                state.ArmorPierce.n2 -= 1;
                new skill().PlaySound("ap.ogg", this);
                await Task.Delay(50);
            }
            if (state.bleed.n2 != 0)
            {
                AddHp(-state.bleed.n1);
                state.bleed.n2 -= 1;
                new skill().PlaySound("bleed.ogg", this);
                await Task.Delay(50);
            }
            if (state.hot.n2 != 0)
            {
                AddHp(state.hot.n1);
                state.hot.n2 -= 1;
            }
            if (state.MpRegen.n2 != 0)
            {
                AddMp(state.MpRegen.n1);
                state.MpRegen.n2 -= 1;
            }
            if (state.MagicBurn.n2 != 0)
            {
                AddMp(-state.MagicBurn.n1);
                state.MagicBurn.n2 -= 1;
                new skill().PlaySound("mb.ogg", this);
                await Task.Delay(50);
            }
            if (state.atks.n2 != 0)
            {
                state.atks.n2 -= 1;
                if (state.atks.n2 == 0)
                {
                    state.atks.n1 = 0;
                }
            }

            // Armor and Reflect counts are lowered and held at 0. Their amounts are cleared once
            // the count is 0, unless state.hold keeps them.
            if (state.Armor.n2>=0)
            {
                state.Armor.n2 -= 1;
                state.Armor.n2 = EditorTools.number.limit(state.Armor.n2,0);
                if (state.Armor.n2 == 0&&!state.hold)
                {
                    state.Armor.n1 = 0;
                }
            }
            if (state.Reflect.n2 >= 0)
            {
                state.Reflect.n2 -= 1;
                state.Reflect.n2 = EditorTools.number.limit(state.Reflect.n2,0);
                if (state.Reflect.n2 == 0&&!state.hold)
                {
                    state.Reflect.n1 = 0;
                }
            }
            // Plain turn counters, each lowered by one until it reaches 0.
            if (state.hemp != 0)
            {
                state.hemp -= 1;
            }
            if (state.stun != 0)
            {
                state.stun -= 1;
            }
            if (state.Immobilize != 0)
            {
                state.Immobilize -= 1;
            }
            if (state.Seal != 0)
            {
                state.Seal -= 1;
            }
        }
        /// <summary>
        /// A value of 0 returns before any sound. MEXP grows with lv, so each pass of the loop
        /// needs more. Example: lv 1, exp 0, +400 → 350 at lv 2, 250 at lv 3, 100 at lv 4, then it
        /// stops because 100 &lt; 200.
        /// </summary>
        public void EXPS(double value,bool fight = false)
        {
            if (value==0)
            {
                return;
            }
            exp += value;
            if (exp>=MEXP)
            {
                // The level-up sound is positional in the Front scene or when no scene is set, and
                // plain elsewhere.
                if (GameScripts.SaveState.scene == TargetKind.Front || GameScripts.SaveState.scene == default(TargetKind))
                {
                    GameScripts.Play3DSoundForRole("upgrade.ogg", this);
                }
                else
                {
                    GameScripts.PlaySound("upgrade.ogg");
                }
                while (exp>=MEXP)
                {
                    exp -= MEXP;
                    upgrade(1,fight);
                }
            }
        }
        /// <summary>
        /// The loop runs while u &lt; value, so a fractional 1.5 gives two levels. math_lv is read
        /// after lv rises. Example from lv 1 to 2: max HP +1.67, max MP +0.33, attack +1.45,
        /// defense +0.33, and HP and MP are refilled.
        /// </summary>
        public void upgrade(double value,bool fight=false)
        {
            for (int u = 0; u < value; u++)
            {
                lv += 1;
                AddMaxHp(1 + math_lv() / 1.5);
                HealHpToFull();
                AddMaxMp(math_lv()/ 3);
                // Set directly rather than through AddMp, so no extra limiting takes place.
                mp = MaxMp;
                _atk += 1 + math_lv() / 2.2;
                _def += math_lv() / 3;
            }
            
        }
        /// <summary>
        /// Growth factor: 1 up to lv 29, then lv/15 rounded down, e.g. lv 45 gives 3. A floored
        /// result of 0 becomes 1.
        /// </summary>
        public double math_lv()
        {
            double a = 1;
            if (lv > 10)
            {
                a = lv / 15;
            }
            a = Math.Floor(a);
            if (a == 0)
            {
                a = 1;
            }
            return a;
        }
        public void SetWarState(bool war=true)
        {
            this.war = war;
            if (war)
            {
                GameScripts.PlaySound("war.ogg");
            }
            else
            {
                GameScripts.PlaySound("rest.ogg");
            }
        }

        /// <summary>
        /// Builds the status text: name, brief, level, and experience/MEXP truncated to whole
        /// numbers, then one line for each filled equipment slot.
        /// </summary>
        public String Describe()
        {
            String say =name;
            say = $"{say}；\n{brief}\n等级{lv}；\n经验值{(long)exp}/{(long)MEXP}。";
            say = armed_say(say, "arms", "手持");
            say = armed_say(say, "hat", "头戴");
            say = armed_say(say, "clothes", "身穿");
            say = armed_say(say, "shoes", "脚踏");
            say = armed_say(say, "pearl", "佩戴");
            return say;
        }
        public string armed_say(String say,String key,String title)
        {
            // A slot counts as filled by its label, but the text shows its name.
            if (this.armed[key].label != "")
            {
                say = say + "\n"+title + this.armed[key].name + "；";
            }
            return say;
        }


        /// <summary>
        /// Base attack and defense are passed through limit with 0 as the bound. Equipment bonuses
        /// are added separately in atk and def.
        /// </summary>
        public void AddAttack(double value)
        {
            _atk += value;
            _atk = EditorTools.number.limit(_atk, 0);
        }
        public void SetAttack(double value)
        {
            _atk = value;
            _atk = EditorTools.number.limit(_atk, 0);
        }
        public void AddDefense(double value)
        {
            _def += value;
            _def = EditorTools.number.limit(_def, 0);
        }

        public void SetDefense(double value)
        {
            _def = value;
            _def = EditorTools.number.limit(_def, 0);
        }



        /// <summary>
        /// 判断技能是否符合条件
        /// </summary>
        /// <returns>符合条件的技能序号，没有则为-1</returns>
        public int skill_choice()
        {
            if (Skill.Count == 0)
            {
                return -1;
            }
            // Scans from the last skill backwards, so later entries take priority. It returns the
            // first one with enough MP and HP, a cooldown that truncates to 0, and a non-empty
            // label. Example: if skill 2 is cooling down and skill 1 fits, the result is 1. Costs
            // are not deducted here.
            for (int index = Skill.Count - 1; index > -1; index--)
            {
                var candidate = Skill[index];
                if (mp >= candidate.mp && hp >= candidate.hp)
                {
                    if ((int)candidate.Cooldown.n1 == 0)
                    {
                        if (!(candidate.label == "" || candidate.label == null))
                        {
                            return index;
                        }
                    }
                }
            }
            return -1;
        }
        
        /// <summary>
        /// value -1 resets every cooldown to 0. Any other value is subtracted and the result is
        /// limited with 0.
        /// </summary>
        public void skill_cd(int value=1)
        {
            foreach (var item in Skill)
            {
                if (value != -1)
                {
                    item.Cooldown.n1 -= value;
                }
                else
                {
                    item.Cooldown.n1 = 0;
                }
                item.Cooldown.n1 = EditorTools.number.limit(item.Cooldown.n1, 0);
                
            }
        }
        /// <summary>
        /// Clears all cooldowns and removes Armor and Reflect, amount and count alike.
        /// </summary>
        public void skill_zero()
        {
            skill_cd(-1);
            state.Armor.give(0, 0);
            state.Reflect.give(0, 0);
        }

        /// <summary>
        /// Parses a single "key=value" line into the role. Afterwards _data holds a fresh snapshot
        /// of every field, so a later birth() call replays the full current state.
        /// </summary>
        public void setvalue(String value, String symbol = "\t")
        {
            _data = new string[] { value };
            birth(symbol);
            _data = data;
        }


        /// <summary>
        /// When no lines have been assigned, it re-parses the role's own data snapshot. Keys it
        /// does not recognise are ignored.
        /// </summary>
        public void birth(String symbol = "\t")
        {
            if (_data == null)
            {
                _data = data;
            }
            if (armeds == null)
            {
                armeds = new List<armed>();
            }
            foreach (var n in _data)
            {
                // "raw" holds the raw text after "=", before GameScripts.replace. Display text
                // keeps that raw form, while numbers are parsed from the replaced value.
                var raw = EditorTools.StringUtil.obtain(n, "=")[1];
                // The key is kv[0]; value goes through GameScripts.replace and a number parse
                // before the switch. Display fields keep the raw text instead.
                var kv = EditorTools.StringUtil.obtain(n, "=");
                var value = kv[1];
                value = GameScripts.replace(value);
                var lvalue = EditorTools.number.parse(value);
                switch (kv[0])
                {
                    case "name":
                        name = raw;
                        break;
                    case "lv":
                        lv = EditorTools.number.parse_long(value);
                        break;
                    case "hp":
                        // The first two numbers from sbh become the current and maximum HP, e.g.
                        // "hp=50/50" sets hp 50 and MaxHp base 50. The "mp" case below sets only
                        // _mp and leaves current mp unchanged.
                        var hpx = EditorTools.number.sbh(value, "/");
                        HpText = raw;
                        _hp.n1 = hpx[0];
                        _hp.n2 = hpx[1];
                        hp = _hp.n1;
                        break;
                    case "mp":
                        var mpx = EditorTools.number.sbh(value, "/");
                        MpText = raw;
                        _mp.n1 = mpx[0];
                        _mp.n2 = mpx[1];
                        break;
                    case "atk":
                        AttackText = raw;
                        _atk = EditorTools.number.parse(GameScripts.replace(AttackText));
                        break;
                    case "def":
                        defs = raw;
                        _def = EditorTools.number.parse(GameScripts.replace(defs));
                        break;
                    case "speed":
                        speed = lvalue;
                        break;
                    case "skill":
                        // The whole skill list is replaced; each entry is passed to
                        // GameScripts.skill, with entries split on symbol.
                        var skills = EditorTools.StringUtil.wbh(value, symbol);
                        var list = new List<skill>();
                        foreach (var k in skills)
                        {
                            list.Add(GameScripts.skill(k));
                        }
                        Skill = list;
                        break;
                    case "armed":
                        var arms = EditorTools.StringUtil.wbh(value, symbol, 6);
                        // The first five entries fill the slots in a fixed order: arms, hat,
                        // clothes, shoes, pearl.
                        this.armed["arms"] = GameScripts.armed(arms[0]);
                        this.armed["hat"] = GameScripts.armed(arms[1]);
                        this.armed["clothes"] = GameScripts.armed(arms[2]);
                        this.armed["shoes"] = GameScripts.armed(arms[3]);
                        this.armed["pearl"] = GameScripts.armed(arms[4]);
                        break;
                    case "exp":
                        exp = lvalue;
                        break;
                    case "voice":
                        value = EditorTools.StringUtil.sjs(value);
                        voice = raw;
                        break;
                    case "brief":
                        brief = raw;
                        break;
                    case "prop":
                        prop = EditorTools.StringUtil.wbh(value, symbol);
                        // The bag is rebuilt from scratch. Items with an empty label or a count of
                        // 0 are left out, while prop keeps every entry.
                        bag.Clear();
                        foreach (var k in prop)
                        {
                            var p = GameScripts.prop_copy(EditorTools.StringUtil.sjs(k));
                            if (!(string.IsNullOrEmpty(p.label)|| p.many==0))
                            {
                                bag.Add(p);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}

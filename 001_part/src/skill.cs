/*
 * Defines a combat skill: its effect values, how they are saved and loaded as key=value text
 * lines, and how they act on two roles in a fight. The data getter writes the current values as
 * lines, and birth (called by setvalue) parses such lines back into the fields. In a fight,
 * UseAttack works out damage through reflect, armor and true damage, then feeds experience into
 * GainExp, which calls upgrade to level the skill. The other Use/u_ methods copy or add this
 * skill's number pairs into a role's state. In ShowDescription, n1 of a pair is shown as the
 * amount and n2 as the duration.
 */
using System;
using System.Threading.Tasks;
using EditorTools;

namespace 流光游戏编辑器
{

    [Serializable()]
    public class skill: every<skill>
    {
        public bool flat = false;
        public double HeightScale = 1;//伤害折扣
        public double exp = 0;//当前经验
        public string Fixed = "";
        public number atks = new number(0,0);//攻击
        public number Defense = new number(0, 0);//防御
        public string TrueDamageExpr = "0";//真实伤害
        public number heal = new number(0, 0);//血量恢复
        public double mp =0;//内力
        public double MaxMp =0;//最大内力
        public double hp = 0;//气血
        public number MpRegen = new number(0, 0);//活气
        public number poison = new number(0, 0);//中毒
        public number ArmorPierce = new number(0, 0);
        public number bleed = new number(0, 0);//流血
        public number MagicBurn = new number(0, 0);
        public number Reflect = new number(0, 0);//反弹
        public number Armor = new number(0, 0);//护盾
        public number hot = new number(0, 0);//持续治疗
        public double BaseAttack = 0;
        public double Attack = 0;//伤害
        public double TrueDamage = 0;//真实伤害
        public double Immobilize = 0;//定身
        public number MnRegen = new number(0, 0);
        public double stun = 0;//晕眩
        public long hemp = 0;//麻痹
        public double Seal = 0;//封印  
        
        /// <summary>
        /// both.n2 is cast to int and passed to PlayMovingSoundAsync in PlayAttackSound.
        /// </summary>
        public number both = new number(1,75);
        public number even = new number(1, 75);
        public double AoeScale = 1;
        public bool hold = false;//持续
        public number Cooldown = new number(0,0);//冷却时间

        public bool show_brief = false;
        /// <summary>
        /// Read from and written to the "time" key.
        /// </summary>
        public int time = 75;
        public string call = "";//召唤
        /// <summary>
        /// Grows with the square of the level: lv 3 needs 90 experience, lv 4 needs 160.
        /// </summary>
        public double MaxExp
        {
            get
            {
                return lv * lv * 10;
            }
        }

        /// <summary>
        /// The getter always rebuilds the lines from the current fields and never returns _data;
        /// the setter only stores lines in _data for birth to read. Keys must match the cases in
        /// birth. cd writes only Cooldown.n2 and heal writes only heal.n1, which matches how birth
        /// rebuilds those pairs. atk writes Attack, which birth loads into both Attack and
        /// BaseAttack, so saving after upgrades makes the levelled damage the new base. exp is not
        /// written.
        /// </summary>
        public string[] data
        {
            get
            {
                return new string[]{
            "name="+this.name,
            "brief="+this.brief,
            "voice="+this.voice,
            "lv="+this.lv,
            "time="+this.time,
            "both="+this.both.tostring(),
            "even="+this.refresh_number(ref even).tostring("\t", new number(1,75)),
            "aoe="+this.AoeScale,
            "cd="+this.Cooldown.n2,
            "mp="+this.mp,
            "hp="+this.hp,
            "atk="+this.Attack,
            "def="+this.Defense.tostring("\t",null),
            "atks="+this.atks.tostring("\t", null),
            "heal="+this.heal.n1,
            "ht="+this.HeightScale,
            "td="+this.TrueDamageExpr,
            "ft="+this.Reflect.n1+"\t"+this.Reflect.n2,
            "arm="+this.Armor.n1+"\t"+this.Armor.n2,
            "se="+this.Seal,
            "mb="+this.MagicBurn.n1 + "\t" + this.MagicBurn.n2,
            "hemp="+this.hemp,
            "stun=" + this.stun,
            "poison="+this.poison.n1 + "\t" + this.poison.n2,
            "bleed="+this.bleed.n1 + "\t" + this.bleed.n2,
            "ap="+this.ArmorPierce.n1 + "\t" + this.ArmorPierce.n2,
            "cc="+this.Immobilize,
            "mpr="+this.MpRegen.tostring(),
            "hot="+this.hot.tostring(),
            "hold="+this.hold,
            "call="+this.call ,
            "use="+EditorTools.StringUtil.join(this.waying,"#"),
            };

            }
            set
            {
                this._data = value;
            }
        }

        public void PlaySound(string path, roles ro)
        {
            GameScripts.Play3DSoundForRole("skill\\" + path, ro);
        }
        public string getVoice(string folder)
        {
            return get_Voice("skill",folder);
        }


        /// <summary>
        /// The role's browse sound plays only when EditorTools.rand.jl(5, 100) returns true; the
        /// skill's "make" voice always plays.
        /// </summary>
        public void bf_make(roles ro)//施法
        {
            if (EditorTools.rand.jl(5, 100))
            {
            GameScripts.Play3DSoundForRole("role\\" + ro.voice + "\\browse.ogg", ro);
            }
            PlaySound(this.getVoice("make"), ro);
        }

        /// <summary>
        /// Takes the field by ref, so a null field is replaced in place by a new number and the
        /// caller never gets null back.
        /// </summary>
        public number refresh_number(ref number value)
        {
            if (value == null)
            {
                value = new number();
            }
            return value;
        }
        public void PlayAttackSound(roles ro)//释放
        {
            // The two trailing arguments are mirrored between the two sides. Scenes other than
            // Team and your play nothing.
            switch (ro.scene)
            {
                case TargetKind.Team:
                    GameScripts.PlayMovingSoundAsync("skill\\" + this.getVoice("atk"), (int)both.n2, 10, -5);
                    break;
                case TargetKind.your:
                    GameScripts.PlayMovingSoundAsync("skill\\" + this.getVoice("atk"), (int)both.n2, -10, 5);
                    break;
            }
        }
        public void PlayInSound(roles ro)//伤害
        {
            PlaySound(this.getVoice("in") ?? "", ro);
        }

        /// <summary>
        /// The local hp is the damage being built up; it hides the hp field, which is the health
        /// cost. Example: me.atk 20, Attack 15, state atks.n1 5 gives 40; minus you.def 10 and
        /// Defense.n1 0 gives 30; HeightScale 1 keeps 30.
        /// </summary>
        public async Task UseAttack(roles me,roles you)
        {
            double hp = (me.atk + this.Attack + me.state.atks.n1) - (you.def + you.state.Defense.n1);
            hp = number.limit(hp, 0);
            hp *= this.HeightScale;



            // Reflect acts only when both its amount and duration are nonzero. With Reflect.n1 20,
            // damage 30 is below 40, so the attacker takes 15*0.9+20*0.5-10*0.9 = 14.5 and damage
            // halves to 15. With Reflect.n1 10, 30 is at least 20, so damage drops to 20.
            if (you.state.Reflect.n1 != 0 && you.state.Reflect.n2 != 0)
            {
                if (hp < you.state.Reflect.n1 * 2)
                {
                    PlaySound("ft.ogg",me);
                    await Task.Delay(75);
                    double n = this.Attack * 0.9 + me.atk * 0.5 - you.def * 0.9;
                    n = number.limit(n, 0);
                    me.AddHp(-n);
                    hp *= 0.5;
                }else if(hp >= you.state.Reflect.n1 * 2) 
                {
                    hp = hp - you.state.Reflect.n1;
                    this.PlaySound("ft1.ogg",you);
                }
            }


            // Armor needs a nonzero duration. Damage below the armor amount is fully absorbed and
            // the armor shrinks. Otherwise the armor amount is subtracted, give() is called on the
            // armor pair and the skill gets one experience.
            if (you.state.Armor.n2 != 0 && (long)you.state.Armor.n1 >= 0)
            {
                if (hp < you.state.Armor.n1)
                {
                    you.state.Armor.n1 = you.state.Armor.n1 - hp;
                    you.state.Armor.n1 = number.limit(you.state.Armor.n1, 0);
                    this.PlaySound("arm.ogg",you);
                    hp = 0;
                }
                else if (hp >= you.state.Armor.n1)
                {
                    hp = hp - you.state.Armor.n1;
                    this.PlaySound("arm1.ogg",you);
                    you.state.Armor.give();
                    GainExp(1, me, true);
                }
            }

            you.state.Armor.n1 = number.limit(you.state.Armor.n1, 0);

            // True damage is added after reflect and armor, so neither one lowers it. The
            // expression is filled in by GameScripts.replace with attacker, target and this skill,
            // then parsed as a number.
            hp += this.TrueDamage;
            if (!string.IsNullOrEmpty(TrueDamageExpr))
            {
                string value = GameScripts.replace(TrueDamageExpr, null, me, you, this, null);
                hp += EditorTools.number.parse(value);
            }

            if (GameScripts.IniSettings.uh_tts)
            {
                GameScripts.SpeakText((long)hp);
            }
            
            // The (long) cast drops the fraction of the damage.
            you.AddHp(-(long)hp);

            // Damage goes through number.limit(hp, 0, 100) before dividing, so 50 damage gives 1.5
            // experience.
            this.GainExp(1 + number.limit(hp, 0, 100) / 100, me, true);

            if (hp > 0)
            {
                me.EXPS(1, false);
                // The kill bonus applies only when this hit did damage and left the target below 1
                // hp. The win sound plays only if its file exists, and the task waits for
                // sound_move's length before the extra experience.
                if (you.hp < 1)
                {
                    if (System.IO.File.Exists(GameScripts.prefixs() + "sound\\role\\" + me.voice + "\\win.ogg"))
                    {
                        GameScripts.Play3DSoundForRole("role\\" + me.getVoice("win"), me);
                        await Task.Delay((int)GameScripts.sound_move.length());
                    }
                    this.GainExp(1, me, false);
                }
            }





        }

        public void u_heal(roles me)
        {
            me.AddHp(this.heal.n1);
        }


        /// <summary>
        /// Replaces the role's defense state instead of adding to it, and only when this skill's
        /// defense has a duration.
        /// </summary>
        public void UseDefense(roles me)
        {
            if (Defense.n2 != 0)
            {
                me.state.Defense = EditorTools.storage.copy(this.Defense);
            }
        }

        /// <summary>
        /// This and the other additive methods below sum both amount and duration, so applying the
        /// same skill twice stacks both.
        /// </summary>
        public void u_poison(roles me,roles you)
        {
            you.state.poison.n1 += this.poison.n1;
            you.state.poison.n2 += this.poison.n2;
        }

        public void UseArmorPierce(roles me, roles you)
        {
            you.state.ArmorPierce.n1 += this.ArmorPierce.n1;
            you.state.ArmorPierce.n2 += this.ArmorPierce.n2;
        }

        public void u_bleed(roles me, roles you)
        {
            you.state.bleed.n1 += this.bleed.n1;
            you.state.bleed.n2 += this.bleed.n2;
        }

        public void UseMagicBurn(roles me, roles you)
        {
            you.state.MagicBurn.n1 += this.MagicBurn.n1;
            you.state.MagicBurn.n2 += this.MagicBurn.n2;
        }

        /// <summary>
        /// Overwrites the heal-over-time state rather than stacking, and only when a duration is
        /// set.
        /// </summary>
        public void u_hot(roles me)
        {
            if (this.hot.n2 != 0)
            {
                me.state.hot.n1 = this.hot.n1;
                me.state.hot.n2 = this.hot.n2;
            }
        }

        public void u_atks(roles me)
        {
            me.state.atks.n1 += this.atks.n1;
            me.state.atks.n2 += this.atks.n2;
        }

        /// <summary>
        /// Overwrites with no duration check, so a skill with a zero pair clears the role's current
        /// regen.
        /// </summary>
        public void UseMpRegen(roles me)
        {
            me.state.MpRegen.n1 = this.MpRegen.n1;
            me.state.MpRegen.n2 = this.MpRegen.n2;
        }

        /// <summary>
        /// Adds to the target's state with no zero check and no sound.
        /// </summary>
        public void u_hemp(roles me, roles you)
        {
            you.state.hemp += this.hemp;
        }

       /// <summary>
       /// Stun, Immobilize and Seal add to the target and play their sound only when this skill's
       /// value is nonzero.
       /// </summary>
       public void u_stun(roles me, roles you)
        {
            if (stun != 0)
            {
                you.state.stun += this.stun;
                this.PlaySound("stun.ogg", you);
            }
        }

        public void UseImmobilize(roles me, roles you)
        {
            if (Immobilize != 0)
            {
                you.state.Immobilize += this.Immobilize;
                this.PlaySound("cc.ogg",you);
            }
        }

        public void UseSeal(roles me, roles you)
        {
            if (Seal != 0)
            {
                you.state.Seal += this.Seal;
                this.PlaySound("se.ogg",you);
            }
        }
        /// <summary>
        /// Both amount and duration are added, so shields from several skills stack on the caster.
        /// </summary>
        public void MergeArmor(roles me)//护盾
        {
            me.state.Armor.n1 += this.Armor.n1;
            me.state.Armor.n2 += this.Armor.n2;
        }

        public void MergeReflect(roles me)//反弹
        {
            me.state.Reflect.n1 += this.Reflect.n1;
            me.state.Reflect.n2 += this.Reflect.n2;
        }

        //显示武功信息
        public string ShowDescription()
        {
            // When show_brief is set, only the name and brief are returned.
            string say = this.name + "；";
            say += "\n" + this.brief;
            
            if (!show_brief)
            {
                say = say + "\n等级" + this.lv;
                say += "：" + EditorTools.StringUtil.percent(exp, MaxExp) + "；";
                if (this.Cooldown.n2 > 0)
                {
                    // The shown cooldown is one less than the stored value: cd 3 shows 2.
                    say += "\n冷却" + ((long)this.Cooldown.n2 - 1) + "；";
                }
                if (this.Attack != 0)
                {
                    say += "\n伤害" + (long)this.Attack + "；";
                }

                if (this.hot.n2 != 0)
                {
                    say += "\n活血" + (long)this.hot.n1 + "，持续时长" + (long)this.hot.n2 + "；";
                }

                if (this.MpRegen.n2 != 0)
                {
                    say += "\n活气" + (long)this.MpRegen.n1 + "，持续时长" + (long)this.MpRegen.n2 + "；";
                }

                if (this.atks.n2 != 0)
                {
                    say += "\n攻击" + (long)atks.n1 + "，持续时间" + (long)atks.n2 + "；";
                }

                if (this.Defense.n2 != 0)
                {
                    say += "\n防御" + (long)Defense.n1 + "，持续时间" + (long)Defense.n2 + "；";
                }
                if (this.Armor.n2 != 0)
                {
                    say += "\n护盾" + (long)Armor.n1 + "，持续时间" + (long)Armor.n2 + "；";
                }
                if (this.Reflect.n2 != 0)
                {
                    say += "\n反弹" + (long)Reflect.n1 + "，持续时间" + (long)Reflect.n2 + "；";
                }
                if (this.stun != 0)
                {
                    say += "\n晕眩" + (long)this.stun;
                }

                if (this.hp != 0)
                {
                    say += "\n需要气血" + (long)this.hp + "；";
                }

                if (this.mp != 0)
                {
                    say += "\n需要mp" + (long)this.mp + "；";
                }
                if (this.TrueDamage != 0)
                {
                    say += "\n真实伤害" + (long)this.TrueDamage + "；";
                }
                if (this.Immobilize != 0)
                {
                    say += "\n定身" + (long)this.Immobilize + "；";
                }
                if (this.Seal != 0)
                {
                    say += "\n封印" + (long)this.Seal + "；";
                }
                if (this.hemp != 0)
                {
                    say += "\n麻痹" + this.hemp + "；";
                }

            }






            return say;

        }

        /// <summary>
        /// Appends the line only when the pair has a duration. Strings are immutable, so the caller
        /// must use the returned value.
        /// </summary>
        public string ADD_show(string say,string name,number value)
        {
            if (value.n2 != 0)
            {
                say += "\n" + name + (long)value.n1 + "，持续时长" + (long)value.n2;
            }

            return say;
        }



        /// <summary>
        /// The loop can level up more than once, and MaxExp is read again after each upgrade
        /// because lv has grown. Example: lv 1 with exp 9 gaining 50 gives 59; subtract 10 to reach
        /// lv 2 (49); subtract 40 to reach lv 3 (9), and 9 is below 90, so it stops.
        /// </summary>
        public void GainExp(double value,roles me, bool fight = false)
        {
            exp += value;
            if (exp >= MaxExp)
            {
                while (exp >= MaxExp)
                {
                    exp -= MaxExp;
                    this.upgrade(1);
                }

            }
        }

        /// <summary>
        /// Each level raises Attack using the new lv: BaseAttack 10 going from lv 1 to 2 adds
        /// 10*(0.2+0.1) = 3. The other values grow by compound percentages, 10% per level except
        /// Reflect.n1 at 5%. lv / 10.0 keeps the division in floating point.
        /// </summary>
        public void upgrade(long value)
        {
            for (int i = 0;i < value; i++)
            {
                lv += 1;
                Attack += this.BaseAttack * (lv / 10.0 + 0.1);
                heal.n1 += heal.n1 * 0.1;
                hot.n1 *= 1.1;
                MpRegen.n1 *= 1.1;
                Armor.n1 *= 1.1;
                Armor.n2 *= 1.1;
                Reflect.n2 *= 1.1;
                Reflect.n1 *= 1.05;
                poison.n1 *= 1.1;
            }
        }

        /// <summary>
        /// call holds entries joined by "+", each entry being a role name and a mode joined by ".".
        /// The mode "next" looks the role up through GameScripts.roling and any other mode through
        /// GetRole. Each summon joins the caster's side panel, takes the caster's scene, is
        /// restored to full hp and mp, and is followed by a 25 ms pause.
        /// </summary>
        public async Task u_call(roles me)
        {
            string[] data = EditorTools.StringUtil.wbh(call, "+", 1);
            foreach(string v in data)
            {
                if (v != "")
                {
                    string[] value = EditorTools.StringUtil.wbh(v, ".", 1);
                    roles other = new roles();
                    if (value[0] != "")
                    {
                        if (value[1] == "next")
                        {
                            other = GameScripts.roling(value[0]);
                        }
                        else
                        {
                            other = GameScripts.GetRole(value[0]);
                        }
                        switch (me.scene)
                        {
                            case TargetKind.Team:
                                GameScripts.FightRound.our.panel.Add(other);
                                break;
                            case TargetKind.your:
                                GameScripts.FightRound.your.panel.Add(other);
                                break;
                        }

                        GameScripts.Play3DSoundForRole("role\\" + other.voice + "\\browse.ogg", me);
                        other.scene = me.scene;
                        // On the Team side the summon's our field is set to TargetKind.Other.
                        if (other.scene == TargetKind.Team)
                        {
                            other.our = TargetKind.Other;
                        }
                        other.HealHpToFull();
                        other.RestoreMpToFull();
                        await Task.Delay(25);


                    }
                }
            }
        }
        /// <summary>
        /// Applies one key=value line: birth parses it alone, then _data is rebuilt from the getter
        /// so it holds every field again.
        /// </summary>
        public void setvalue(string value,string symbol = "\t")
        {
            _data = new string[]{value};
            this.birth(symbol);
            _data = this.data;
        }

        /// <summary>
        /// With no lines stored, birth re-reads the getter's output, which loads the current values
        /// again.
        /// </summary>
        public void birth(string symbol = "\t")
        {
            if (_data == null)
            {
                _data = this.data;
            }
            foreach (string s in this._data)
            {
                // value is the raw right-hand side, without GameScripts.replace. name, brief,
                // voice, td and use use this raw value, while numeric keys, call and hold use the
                // replaced text.
                string value = EditorTools.StringUtil.obtain(s)[1];
                string[] kv = EditorTools.StringUtil.obtain(GameScripts.replace(s, null, null, null, null, null));
                string replaced = kv[1];
                double v = EditorTools.number.parse(replaced);
                // The pair is built for every line, text keys included, by splitting the replaced
                // text on symbol (a tab by default).
                EditorTools.number n = new EditorTools.number(EditorTools.number.sbh(replaced, symbol)[0], EditorTools.number.sbh(replaced, symbol)[1]);
                // Keys not listed here are ignored.
                switch (kv[0])
                {
                    case "name":
                        this.name = value;
                        break;
                    case "brief":
                        this.brief = value;
                        break;
                    case "voice":
                        this.voice = value;
                        break;
                    case "lv":
                        this.lv = (long)v;
                        break;
                    case "mp":
                        this.mp = v;
                        break;
                    case "hp":
                        this.hp = v;
                        break;
                    case "atk":
                        this.BaseAttack = v;
                        this.Attack = v;
                        break;
                    case "def":
                        this.Defense = n;
                        break;
                    case "both":
                        this.both = n;
                        break;
                    case "even":
                        this.even = n;
                        break;
                    case "time":
                        this.time = (int)v;
                        break;
                    case "poison":
                        this.poison = n;
                        break;
                    case "heal":
                        this.heal =new number(v,0);
                        break;
                    case "bleed":
                        this.bleed = n;
                        break;
                    case "ap":
                        this.ArmorPierce = n;
                        break;
                    case "ft":
                        this.Reflect = n;
                        break;
                    case "arm":
                        this.Armor = n;
                        break;
                    case "hemp":
                        this.hemp = (long)v;
                        break;
                    // The stun value is cast to long, so any fraction is dropped even though the
                    // field is a double.
                    case "stun":
                        this.stun = (long)v;
                        break;
                    case "cc":
                        this.Immobilize = v;
                        break;
                    case "se":
                        this.Seal = v;
                        break;
                    case "mb":
                        this.MagicBurn = n;
                        break;
                    case "hot":
                        this.hot = n;
                        break;
                    case "mpr":
                        this.MpRegen = n;
                        break;
                    case "atks":
                        this.atks = n;
                        break;
                    case "td":
                        this.TrueDamageExpr = value;
                        break;
                    case "ht":
                        this.HeightScale = v;
                        break;
                    // Only a duration is loaded; the amount is always 0.
                    case "cd":
                        this.Cooldown = new number(0, v);
                        break;
                    case "use":
                        this.waying = EditorTools.StringUtil.wbh(value, "#");
                        break;
                    case "call":
                        this.call = replaced;
                        break;
                    case "aoe":
                        this.AoeScale = v;
                        break;
                    case "hold":
                        this.hold = EditorTools.StringUtil.tf(replaced);
                        break;
                }


            }
        }



    }




}

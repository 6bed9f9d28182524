/*
 * Turns dotted variable paths from the editor into display text. role reads a role key and a
 * property key out of its argument, looks the role up through way.roling and returns that property
 * as a string. For the state entry and for entries of the role's Skill list, role passes what is
 * left of the path on to skill, so the skill keys also work after a role path. map hands
 * word.results a callback that swaps the names label, name, bgm, bjy and foot for fields of the
 * map object in way.sv.mo. Each lookup is a chain of ordinal string comparisons that works like a
 * switch, and keys that match nothing give an empty string.
 */
using fenvenia;


namespace 流光游戏编辑器
{
    /// <summary>
    /// Only static methods are declared here, and the class keeps no fields, so every result
    /// depends only on the arguments and on what way and word return at call time.
    /// </summary>
    public  class varp_value
    {
        /// <summary>
        /// Each part of the path is computed before any key is tested, so every word call below
        /// runs even for keys that never use its result, such as name. Numeric fields come back
        /// through string.Format, which uses the current culture. A skill position that is out of
        /// range, or a skill label that is not found, gives the text False instead of throwing.
        /// </summary>
        public static string role(string value)
        {
            // Stays empty when the property key is null or matches none of the fourteen names
            // tested below, and in that case it is what gets returned.
            string text = "";
            // Only element 0 of this result is used, as the role key passed to way.roling on the
            // following lines.
            string[] array = word.wbh(value,'.',1);
            // The second element from word.obtain carries the rest of the path, and both the
            // property key and the skill sub-path are taken from it.
            string text2 = word.obtain(value, '.')[1];
            // text3 is the property key that chooses a branch in the comparison chain, for example
            // hp, state or skill.
            string text3 = word.wbh(text2, '.', 0)[0];
            // The role is looked up before the key is checked, so way.roling runs on every call,
            // including calls whose key matches nothing.
            roles roles = way.roling(array[0]);
            // text4 is the remainder after the property key. Only the state, skill and skill1
            // branches read it, and they pass it on to the skill method.
            string text4 = word.obtain(text2, '.')[1];
            string a;
            // The assign-then-test form gives a null check on the key, so a null key skips the
            // whole chain and the method returns the empty text.
            if ((a = text3) != null)
            {
                // Each negated test falls through to the next name, so the whole chain acts as a
                // switch on text3, with the name case handled by the final else. The == operator
                // on strings compares ordinally and is case sensitive, so Name or HP matches
                // nothing.
                if (!(a == "name"))
                {
                    if (!(a == "lv"))
                    {
                        if (!(a == "voice"))
                        {
                            if (!(a == "speed"))
                            {
                                if (!(a == "hp"))
                                {
                                    if (!(a == "mp"))
                                    {
                                        if (!(a == "mhp"))
                                        {
                                            if (!(a == "mmp"))
                                            {
                                                if (!(a == "atk"))
                                                {
                                                    if (!(a == "def"))
                                                    {
                                                        if (!(a == "brief"))
                                                        {
                                                            if (!(a == "state"))
                                                            {
                                                                if (!(a == "skill"))
                                                                {
                                                                    // skill1 finds a skill by its label instead of its
                                                                    // position. Any other unmatched key ends here with
                                                                    // text still empty.
                                                                    if (a == "skill1")
                                                                    {
                                                                        // array2[0] is matched against the skill labels, and
                                                                        // array2[1] is the skill property key handed to
                                                                        // skill.
                                                                        string[] array2 = word.obtain(text4, '.');
                                                                        // FindIndex returns the first skill whose label
                                                                        // equals the key, or -1 when no skill matches,
                                                                        // including when the list is empty.
                                                                        int num = roles.Skill.FindIndex(k => k.label == array2[0]);
                                                                        // An index from FindIndex is either -1 or inside the
                                                                        // list, so the only case this check rejects is a
                                                                        // label that was not found.
                                                                        bool flag = num >= 0 && num < roles.Skill.Count;
                                                                        // flag2 is only a copy of flag and changes nothing
                                                                        // about the branch taken.
                                                                        bool flag2 = flag;
                                                                        if (flag2)
                                                                        {
                                                                            // The skill property is resolved by the same key
                                                                            // table that the state branch uses.
                                                                            text = skill(roles.Skill[num], array2[1]);
                                                                        }
                                                                        else
                                                                        {
                                                                            // Formatting the boolean false gives the text False,
                                                                            // so callers see that word when the label does not
                                                                            // exist.
                                                                            text = string.Format("{0}", new object[]
                                                                            {
                                                                    false
                                                                            });
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // array3[0] holds the skill's position in the list,
                                                                    // counting from one, and array3[1] holds the skill
                                                                    // property key.
                                                                    string[] array3 = word.obtain(text4, '.');
                                                                    // The path uses one-based numbering: a position that
                                                                    // parses to 1 gives index 0, the first skill, and 3
                                                                    // gives index 2. The parsed value is cast to int
                                                                    // before the subtraction.
                                                                    int num2 = (int)number.parse(array3[0]) - 1;
                                                                    // Both bounds are checked because the position comes
                                                                    // from text. A position of 0 becomes -1, and a
                                                                    // position past the end of Skill reaches Count or
                                                                    // beyond, and both go to the False branch.
                                                                    bool flag3 = num2 < roles.Skill.Count && num2 >= 0;
                                                                    bool flag4 = flag3;
                                                                    if (flag4)
                                                                    {
                                                                        // The role's skill at that position is read with the
                                                                        // remaining key, for example name or atk.
                                                                        text = skill(roles.Skill[num2], array3[1]);
                                                                    }
                                                                    else
                                                                    {
                                                                        // Gives the text False for a position outside the
                                                                        // list, the same result skill1 gives for an unknown
                                                                        // label.
                                                                        text = string.Format("{0}", new object[]
                                                                        {
                                                                false
                                                                        });
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // roles.state is passed to the skill method, so the
                                                                // state entry is read with the same 27 keys as a
                                                                // skill. text4 is used as the key without being
                                                                // split further, unlike in the skill branches.
                                                                text = skill(roles.state, text4);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // String fields are returned as they are, so a null
                                                            // brief comes back as null, whereas the
                                                            // string.Format branches turn a null into empty
                                                            // text.
                                                            text = roles.brief;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // string.Format with a single placeholder gives the
                                                        // value's own text in the current culture, which is
                                                        // the same pattern every numeric field in this chain
                                                        // follows.
                                                        text = string.Format("{0}", new object[]
                                                        {
                                            roles.def
                                                        });
                                                    }
                                                }
                                                else
                                                {
                                                    text = string.Format("{0}", new object[]
                                                    {
                                        roles.atk
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                text = string.Format("{0}", new object[]
                                                {
                                    roles.mmp
                                                });
                                            }
                                        }
                                        else
                                        {
                                            text = string.Format("{0}", new object[]
                                            {
                                roles.mhp
                                            });
                                        }
                                    }
                                    else
                                    {
                                        text = string.Format("{0}", new object[]
                                        {
                            roles.mp
                                        });
                                    }
                                }
                                else
                                {
                                    text = string.Format("{0}", new object[]
                                    {
                        roles.hp
                                    });
                                }
                            }
                            else
                            {
                                text = string.Format("{0}", new object[]
                                {
                    roles.speed
                                });
                            }
                        }
                        else
                        {
                            // voice is returned without formatting, so a null voice stays null, as
                            // brief and name do.
                            text = roles.voice;
                        }
                    }
                    else
                    {
                        // lv is formatted to text. The name case is handled last, by the outer
                        // else, because that is the first test in the chain.
                        text = string.Format("{0}", new object[]
                        {
                    roles.lv
                        });
                    }
                
                }
                else
                {
                    text = roles.name;
                }
            }
            // The text is empty when no key matched, False when a skill lookup failed, and
            // otherwise the property's text.
            return text;
        }
        /// <summary>
        /// Unlike role and skill, this method does not pick one field by key. It gives word.results
        /// a callback, and the callback decides, one name at a time, what each name is replaced
        /// with.
        /// </summary>
        public static string map(string varp)
        {
            // The map object is read once, before word.results runs, and the callback captures
            // this local. Every call of the callback during one map call therefore reads the same
            // object.
            map mo = way.sv.mo;
            // The callback receives a name and returns its replacement. What word.results does
            // with the returned strings is left to that method.
            return word.results(varp, delegate (string t)
            {
                string a;
                // A null name skips the comparisons and is returned as null.
                if ((a = t) != null)
                {
                    // The five recognised names are label, name, bgm, bjy and foot. Each one is
                    // replaced by the map field of the same name.
                    if (!(a == "label"))
                    {
                        if (!(a == "name"))
                        {
                            if (!(a == "bgm"))
                            {
                                if (!(a == "bjy"))
                                {
                                    // A name that matches none of the five keeps its own text,
                                    // because t is only reassigned inside a matching branch and t
                                    // is what gets returned.
                                    if (a == "foot")
                                    {
                                        t = mo.foot;
                                    }
                                }
                                else
                                {
                                    t = mo.bjy;
                                }
                            }
                            else
                            {
                                t = mo.bgm;
                            }
                        }
                        else
                        {
                            t = mo.name;
                        }
                    }
                    else
                    {
                        t = mo.label;
                    }
                }
                // t now holds either a map field or the unchanged name.
                return t;
            });
        }
        /// <summary>
        /// Reads one property of a skill as text. The same method serves the role paths for the
        /// state entry and for both forms of skill entry. Twenty-seven keys are recognised, and any
        /// other key gives empty text.
        /// </summary>
        public static string skill(skill sk, string value)
        {
            // Stays empty for a null key or any key outside the 27 recognised names, and is
            // returned unchanged in that case.
            string result = "";
            string a;
            // Like the chain in role, this test is a null guard, and the negated comparisons below
            // act as an ordinal, case-sensitive switch on the key.
            if ((a = value) != null)
            {
                if (!(a == "label"))
                {
                    if (!(a == "brief"))
                    {
                        if (!(a == "name"))
                        {
                            if (!(a == "atks"))
                            {
                                if (!(a == "time"))
                                {
                                    if (!(a == "atk"))
                                    {
                                        if (!(a == "mexp"))
                                        {
                                            if (!(a == "ft"))
                                            {
                                                if (!(a == "heal"))
                                                {
                                                    if (!(a == "arm"))
                                                    {
                                                        if (!(a == "def"))
                                                        {
                                                            if (!(a == "stun"))
                                                            {
                                                                if (!(a == "mp"))
                                                                {
                                                                    if (!(a == "hp"))
                                                                    {
                                                                        if (!(a == "aoe"))
                                                                        {
                                                                            if (!(a == "exp"))
                                                                            {
                                                                                if (!(a == "hot"))
                                                                                {
                                                                                    if (!(a == "hemp"))
                                                                                    {
                                                                                        if (!(a == "hold"))
                                                                                        {
                                                                                            if (!(a == "mpr"))
                                                                                            {
                                                                                                if (!(a == "lv"))
                                                                                                {
                                                                                                    if (!(a == "both"))
                                                                                                    {
                                                                                                        if (!(a == "ht"))
                                                                                                        {
                                                                                                            if (!(a == "mb"))
                                                                                                            {
                                                                                                                if (!(a == "se"))
                                                                                                                {
                                                                                                                    // poison and voice are the last two keys tested. Any
                                                                                                                    // key that also fails these two leaves result empty.
                                                                                                                    if (a == "poison")
                                                                                                                    {
                                                                                                                        // Fields read through tostring or ToString with the
                                                                                                                        // "+" argument fall back to empty text when the call
                                                                                                                        // returns null, so these branches never return null.
                                                                                                                        result = sk.poison.tostring("+") ?? "";
                                                                                                                    }
                                                                                                                    else if (a == "voice")
                                                                                                                    {
                                                                                                                        // voice is assigned directly, so unlike the fields
                                                                                                                        // above a null voice is returned as null.
                                                                                                                        result = sk.voice;
                                                                                                                    }
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    // se is formatted with string.Format, in the same
                                                                                                                    // way as time, mexp, mp, hp, aoe, exp, hold, mpr and
                                                                                                                    // lv.
                                                                                                                    result = string.Format("{0}", new object[]
                                                                                                                    {
                                                                                                sk.se
                                                                                                                    });
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                // mb goes through tostring("+") in the same way as
                                                                                                                // atks, ft, heal, arm, def, hot, both and poison.
                                                                                                                result = sk.mb.tostring("+") ?? "";
                                                                                                            }
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            // The key ht reads the member Ht, with a capital H,
                                                                                                            // through ToString("+"). The same uppercase call is
                                                                                                            // used for stun, atk and hemp.
                                                                                                            result = sk.Ht.ToString("+") ?? "";
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // both is read through the same tostring("+") call
                                                                                                        // as the other fields in this group.
                                                                                                        result = sk.both.tostring("+") ?? "";
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // The key lv here is the skill's own lv field,
                                                                                                    // separate from the role lv that role returns for
                                                                                                    // the key lv.
                                                                                                    result = string.Format("{0}", new object[]
                                                                                                    {
                                                                                        sk.lv
                                                                                                    });
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // mpr is formatted through string.Format like the
                                                                                                // other plain fields.
                                                                                                result = string.Format("{0}", new object[]
                                                                                                {
                                                                                    sk.mpr
                                                                                                });
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // hold is formatted through string.Format, so a null
                                                                                            // value becomes empty text.
                                                                                            result = string.Format("{0}", new object[]
                                                                                            {
                                                                                sk.hold
                                                                                            });
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // hemp goes through the uppercase ToString with "+",
                                                                                        // and a null result falls back to empty text.
                                                                                        result = sk.hemp.ToString("+") ?? "";
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // hot uses the lowercase tostring("+") like most of
                                                                                    // the compound fields.
                                                                                    result = sk.hot.tostring("+") ?? "";
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // exp is formatted as plain text, in the same way as
                                                                                // mexp further down the chain.
                                                                                result = string.Format("{0}", new object[]
                                                                                {
                                                                    sk.exp
                                                                                });
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // aoe is formatted through string.Format with the
                                                                            // current culture.
                                                                            result = string.Format("{0}", new object[]
                                                                            {
                                                                sk.aoe
                                                                            });
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // The key hp reads the skill's hp field, not the
                                                                        // role's hp that role returns for the same key.
                                                                        result = string.Format("{0}", new object[]
                                                                        {
                                                            sk.hp
                                                                        });
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // The key mp reads the skill's mp field in the same
                                                                    // way.
                                                                    result = string.Format("{0}", new object[]
                                                                    {
                                                        sk.mp
                                                                    });
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // stun is one of the four keys that use ToString
                                                                // with an uppercase T.
                                                                result = sk.stun.ToString("+") ?? "";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The key def reads the skill's def field through
                                                            // tostring("+"), not the role's def.
                                                            result = sk.def.tostring("+") ?? "";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // arm is read through tostring("+") with the
                                                        // empty-text fallback.
                                                        result = sk.arm.tostring("+") ?? "";
                                                    }
                                                }
                                                else
                                                {
                                                    // heal is read through the same tostring("+") call.
                                                    result = sk.heal.tostring("+") ?? "";
                                                }
                                            }
                                            else
                                            {
                                                // ft is read through the same tostring("+") call.
                                                result = sk.ft.tostring("+") ?? "";
                                            }
                                        }
                                        else
                                        {
                                            // mexp is formatted as plain text.
                                            result = string.Format("{0}", new object[]
                                            {
                                sk.mexp
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // The key atk reads the skill's atk field through
                                        // ToString("+"), not the role's atk.
                                        result = sk.atk.ToString("+") ?? "";
                                    }
                                }
                                else
                                {
                                    // time is formatted through string.Format.
                                    result = string.Format("{0}", new object[]
                                    {
                        sk.time
                                    });
                                }
                            }
                            else
                            {
                                // atks is read through tostring("+"), and a null result falls back
                                // to empty text.
                                result = sk.atks.tostring("+") ?? "";
                            }
                        }
                        else
                        {
                            // name, brief and label are plain strings returned as they are, so a
                            // null value comes back as null.
                            result = sk.name;
                        }
                    }
                    else
                    {
                        // brief is returned without formatting.
                        result = sk.brief;
                    }
                }
                else
                {
                    // label is the same field that role's skill1 branch matches against when it
                    // searches for a skill.
                    result = sk.label;
                }
            }
            // The result is empty for an unmatched or null key, otherwise it is the text of the
            // chosen field.
            return result;
        }
    }
}

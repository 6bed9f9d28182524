/*
 * Turns script variable expressions into text and applies script writes to game state: role and
 * skill stats, bag items, the current map and its cells, save-state settings, ini settings, timers
 * and map voice signs. Each method splits its argument with StringUtil or ArgSplitter, takes one
 * part as a key, reads GameScripts.SaveState or GameScripts.IniSettings, and returns the value as
 * text, or empty text for an unmatched key. Writes happen only when the SET flag is true or getSet
 * gets a value list. ResolveRole hands skill and state lookups to skill(), and iniValue writes
 * ini.dat after each call.
 */
using System;
using System.Collections.Generic;
using EditorTools;
namespace 流光游戏编辑器
{
	public class var_value
	{
		/// <summary>
		/// Reads one field of a role: parts[0] picks the role through GameScripts.roling, field
		/// picks the stat, and right carries any further path for skill and state lookups. A field
		/// no case matches returns empty text.
		/// </summary>
		public static string ResolveRole(string value)
		{
			string result = "";
			string[] parts = StringUtil.wbh(value, ".", 1);
			string rest = StringUtil.obtain(value, ".")[1];
			string field = StringUtil.wbh(rest, ".", 0)[0];
			string right = StringUtil.obtain(rest, ".")[1];
			roles ro = GameScripts.roling(parts[0]);
			switch (field)
			{
			case "name":
				result = ro.name;
				break;
			case "brief":
				result = ro.brief;
				break;
			case "voice":
                result = ro.voice;
                break;
			case "speed":
                result = string.Format("{0}", ro.speed);
                break;
			case "lv":
                result = string.Format("{0}", ro.lv);
                break;
			case "hp":
                // hp, mhp, mp and mmp go through number.integer before formatting; the other
                // numeric stats are formatted as they are.
                result = string.Format("{0}", number.integer(ro.hp, 0));
                break;
			case "mhp":
                result = string.Format("{0}", number.integer(ro.MaxHp, 0));
                break;
			case "mp":
                result = string.Format("{0}", number.integer(ro.mp, 0));
                break;
			case "mmp":
                result = string.Format("{0}", number.integer(ro.MaxMp, 0));
                break;
			case "atk":
                result = string.Format("{0}", ro.atk);
                break;
			case "def":
                result = string.Format("{0}", ro.def);
                break;
			case "skill":
			{
				string[] args = StringUtil.obtain(right, ".");
				// The skill position is 1-based, so "2" selects ro.Skill[1]; "0" or a number past
				// the list gives index -1 or Count and returns "False" instead of a field.
				int index = (int)number.parse(args[0]) - 1;
				if (index < ro.Skill.Count && index >= 0)
				{
					result = var_value.skill(ro.Skill[index], args[1]);
				}
				else
				{
                        result = string.Format("{0}", false);
				}
				break;
			}
			case "skill1":
			{
				string[] args = StringUtil.obtain(right, ".");
				// FindIndex returns -1 when no skill has the label, which falls to the "False"
				// branch.
				int index = ro.Skill.FindIndex((skill k) => k.label == args[0]);
				if (index >= 0 && index < ro.Skill.Count)
				{
					result = var_value.skill(ro.Skill[index], args[1]);
				}
				else
				{
                        result = string.Format("{0}", false);
				}
				break;
			}
			case "state":
				// The whole remainder is the field name here, with no index part, because the role
				// has one state skill.
				result = var_value.skill(ro.state, right);
				break;
			}
			return result;
		}
		/// <summary>
		/// Reads or acts on an item in the player's bag; v.s0 is the action and v.s1 the 1-based
		/// slot. Actions that change the game (refresh, use, lose) run only when SET is true.
		/// </summary>
		public static string ResolveBag(string value, string symbol, bool SET)
		{
			saves sv = GameScripts.SaveState;
			string result = "";
			ArgSplitter v = new ArgSplitter(value, symbol, 0.0);
			int slot = (int)number.parse_long(v.s1);
			slot--;
			// The slot is clamped into the bag; with an empty bag the upper bound is Count - 1 =
			// -1, and in that case a new empty ItemData is used, so label, name and voice read as
			// empty text.
			slot = number.limit(slot, 0, new int?(sv.me.bag.Count - 1));
			ItemData prop = new ItemData();
			if (slot != -1)
			{
				prop = sv.me.bag[slot];
			}
			string s = v.s0;
			if (s != null)
			{
				switch (s)
				{
				case "refresh":
					if (SET)
					{
						GameScripts.propRefresh();
					}
					break;
				case "length":
                    result = string.Format("{0}", sv.me.bag.Count);
                    break;
				case "label":
					result = (prop.label ?? "");
					break;
				case "name":
					result = (prop.name ?? "");
					break;
				case "voice":
					result = (prop.voice ?? "");
					break;
				case "many":
                    result = string.Format("{0}", prop.many);
                    break;
				case "show":
					// show calls bf_move whether or not SET is true.
					prop.bf_move();
					break;
				case "use":
					if (SET)
					{
						prop.use();
					}
					break;
				case "lose":
					if (SET)
					{
						// The amount to lose is the third argument, read as a number.
						prop.losing((long)v.n[2]);
					}
					break;
				case "usek":
					// usek indexes me.props with its own 1-based number, not the bag slot chosen
					// above; an index outside props does nothing, and an empty props slot plays
					// null.ogg.
					slot = (int)v.n[1];
					slot--;
					if (slot >= 0 && slot < GameScripts.SaveState.me.props.Length)
					{
						if (GameScripts.SaveState.me.props[slot] != null)
						{
							GameScripts.SaveState.me.props[slot].use();
						}
						else
						{
							GameScripts.PlaySound("null.ogg", 0.0, 0.0, false);
						}
					}
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// StringUtil.results calls the delegate with each key; known keys become fields of the
		/// current map, xl and yl its x and y, while "event" and unknown keys come back unchanged.
		/// </summary>
		public static string ResolveMap(string varp)
		{
			GameMap mo = GameScripts.SaveState.map;
			return StringUtil.results(varp, delegate(string k)
			{
				switch (k)
				{
				case "label":
					k = mo.label;
					break;
				case "name":
					k = mo.name;
					break;
				case "brief":
					k = mo.getBrief();
					break;
				case "bgm":
					k = mo.bgm;
					break;
				case "bjy":
					k = mo.bjy;
					break;
				case "foot":
					k = mo.foot;
					break;
				case "xl":
                    k = string.Format("{0}", mo.x);
                    break;
				case "yl":
                    k = string.Format("{0}", mo.y);
                    break;
				case "event":
					return k;
				default:
					return k;
				}
				return k;
			});
		}
		/// <summary>
		/// Maps a field name to the skill's value as text. List-like fields are formatted with
		/// tostring("+") and give empty text when that returns null; an unknown or null name gives
		/// empty text.
		/// </summary>
		public static string skill(skill sk, string value)
		{
			string result = "";
			string text = value;
			if (text != null)
			{
				switch (text)
				{
				case "label":
					result = sk.label;
					break;
				case "name":
					result = sk.name;
					break;
				case "brief":
					result = sk.brief;
					break;
				case "voice":
					result = sk.voice;
					break;
				case "lv":
                    result = string.Format("{0}", sk.lv);
                    break;
				case "exp":
                    result = string.Format("{0}", sk.exp);
                    break;
				case "mexp":
                    result = string.Format("{0}", sk.MaxExp);
                    break;
				case "time":
                    result = string.Format("{0}", sk.time);
                    break;
				case "both":
					result = (sk.both.tostring("+") ?? "");
					break;
				case "atk":
                    result = string.Format("{0}", sk.Attack);
                    break;
				case "atks":
					result = (sk.atks.tostring("+") ?? "");
					break;
				case "def":
					result = (sk.Defense.tostring("+") ?? "");
					break;
				case "aoe":
                    result = string.Format("{0}", sk.AoeScale);
                    break;
				case "mp":
                    result = string.Format("{0}", sk.mp);
                    break;
				case "hp":
                    result = string.Format("{0}", sk.hp);
                    break;
				case "heal":
					result = (sk.heal.tostring("+") ?? "");
					break;
				case "ht":
                    result = string.Format("{0}", sk.HeightScale);
                    break;
				case "ft":
					result = (sk.Reflect.tostring("+") ?? "");
					break;
				case "arm":
					result = (sk.Armor.tostring("+") ?? "");
					break;
				case "se":
                    result = string.Format("{0}", sk.Seal);
                    break;
				case "mb":
					result = (sk.MagicBurn.tostring("+") ?? "");
					break;
				case "hot":
					result = (sk.hot.tostring("+") ?? "");
					break;
				case "mpr":
                    result = string.Format("{0}", sk.MpRegen);
                    break;
				case "hemp":
                    result = string.Format("{0}", sk.hemp);
                    break;
				case "stun":
                    result = string.Format("{0}", sk.stun);
                    break;
				case "poison":
					result = (sk.poison.tostring("+") ?? "");
					break;
				case "hold":
                    result = string.Format("{0}", sk.hold);
                    break;
				}
			}
			return result;
		}
		/// <summary>
		/// Wraps the single value in a list so the list overload below takes its write path.
		/// </summary>
		public static void getSet(string obj, string value)
		{
			var_value.getSet(obj, new List<string>
			{
				value
			});
		}
		/// <summary>
		/// When get is true, value must be non-null, since value.Value throws
		/// InvalidOperationException on null. The stored flag is returned as "True" or "False".
		/// </summary>
		public static string getResult(bool get, ref bool sv, bool? value)
		{
			if (get)
			{
				sv = value.Value;
			}
            return string.Format("{0}", sv);
		}
		/// <summary>
		/// A null value means read only; otherwise the field is overwritten and the new text
		/// returned.
		/// </summary>
		public static string getResult(ref string obj, string value)
		{
			if (value != null)
			{
				obj = value;
			}
			return obj;
		}
        /// <summary>
        /// Reads, or writes when value is given, one setting chosen by obj: story and uh live in
        /// IniSettings, the others in the save state. An unknown or null obj returns empty text.
        /// Unlike iniValue, nothing here saves ini.dat.
        /// </summary>
        public static string getSet(string obj, List<string> value = null)
		{
			saves sv = GameScripts.SaveState;
			string result = "";
			// A non-null list means write mode. In read mode the splitter holds three nulls, so
			// args[0] is null and getResult only reads.
			bool write = value != null;
			ArgSplitter args = new ArgSplitter(new List<string>
			{
				null,
				null,
				null
			});
			bool bo = false;
			if (write)
			{
				args = new ArgSplitter(value);
				// The first argument is also read as a boolean for the uh key.
				bo = args.bo[0];
			}
			string text = obj;
			if (text != null)
			{
				if (!(text == "story"))
				{
					if (!(text == "uh"))
					{
						if (!(text == "pv"))
						{
							if (!(text == "plotvoice"))
							{
								if (!(text == "fail"))
								{
									if (!(text == "speed"))
									{
										if (text == "roll")
										{
											// A null plotRoll is set to empty text first, so a
											// read returns "" and not null.
											if (string.IsNullOrEmpty(sv.plotRoll))
											{
												sv.plotRoll = "";
											}
											result = var_value.getResult(ref sv.plotRoll, args[0]);
										}
									}
									else
									{
                                        result = var_value.getResult(ref sv.speed, args[0]);
									}
								}
								else
								{
									// The list is joined with tabs and then split on "@", so "@"
									// alone separates the stored fail entries. A read leaves them.
									if (write)
									{
										string s = String.Join("\t", value);
										GameScripts.SaveState.fail = StringUtil.wbh(s, "@", 0);
									}
									result = String.Join("@", GameScripts.SaveState.fail);
								}
							}
							else
							{
                                // plotvoice and pv both read and write plot_default_voice.
                                result = var_value.getResult(ref sv.plot_default_voice, args[0]);
                            }
						}
						else
						{
                            result = var_value.getResult(ref sv.plot_default_voice, args[0]);
                        }
					}
					else
					{
						result = var_value.getResult(write, ref GameScripts.IniSettings.uh_tts, bo);
					}
				}
				else
				{
					if (write)
					{
						GameScripts.IniSettings.story_if = args.bo[0];
					}
					result = string.Format("{0}", GameScripts.IniSettings.story_if);
				}
			}
			return result;
		}
		/// <summary>
		/// Handles map list commands from the first argument; any other command returns without
		/// changes.
		/// </summary>
		public static void setMap(string value, string symbol)
		{
			saves sv = GameScripts.SaveState;
			ArgSplitter args = new ArgSplitter(value, symbol, 0.0);
			string s0 = args[0];
			if (s0 == "refresh")
			{
				// refresh rebuilds the map state from the game's map definitions.
				GameScripts.mapRefresh(GameScripts.Game.maps);
				return;
			}
			if (s0 == "remove")
			{
				// Scanning from the end and stopping at the first match removes only the last
				// entry with that label.
				for (int i = sv.maps.Count - 1; i >= 0; i--)
				{
					if (sv.maps[i].label == args[1])
					{
						sv.maps.RemoveAt(i);
						if (sv.map.label == args[1])
						{
							// When the removed map is the one the player stands on, it is entered
							// again at the saved x and y.
							GameScripts.EnterMapAsync(sv.map.label, sv.x, sv.y);
						}
						break;
					}
				}
				return;
			}
			if (s0 != "removeall")
			{
				return;
			}
			// removeall empties the list and, if a map is current, enters it again at the saved
			// position.
			sv.maps = new List<GameMap>();
			if (sv.map != null)
			{
				GameScripts.EnterMapAsync(sv.map.label, sv.x, sv.y);
			}
		}
		/// <summary>
		/// Reads or, when SET is true, writes one ini setting chosen by v.s0; unknown keys and the
		/// role key return empty text.
		/// </summary>
		public static string iniValue(string value, string symbol, bool SET)
		{
			iniGame iniGame = GameScripts.IniSettings;
			string result = "";
			ArgSplitter v = new ArgSplitter(value, symbol, 0.0);
			string s = v.s0;
			if (s != null)
			{
				if (!(s == "volume"))
				{
					if (!(s == "uh"))
					{
						if (!(s == "story"))
						{
							if (!(s == "event"))
							{
								if (!(s == "open"))
								{
									if (!(s == "close"))
									{
										if (!(s == "otc"))
										{
											if (!(s == "free"))
											{
												if (s == "role")
												{
													// role keeps one entry per label in roleing, with
													// the label defaulting to the player's own label. An
													// existing entry is replaced by the role found for
													// label + ".next"; a new label adds the role for the
													// label itself.
													if (iniGame.roleing == null)
													{
														iniGame.roleing = new List<roles>();
													}
													bool found = false;
													string label = v.s1;
													if (string.IsNullOrEmpty(label))
													{
														label = GameScripts.SaveState.me.label;
													}
													for (int i = 0; i < iniGame.roleing.Count; i++)
													{
														if (iniGame.roleing[i].label == label)
														{
															iniGame.roleing[i] = GameScripts.roling(label + ".next");
															found = true;
															break;
														}
													}
													if (!found)
													{
														iniGame.roleing.Add(GameScripts.roling(label));
													}
												}
											}
											else
											{
												if (SET)
												{
													iniGame.freeMany = v.n[1];
												}
												result = string.Format("{0}", iniGame.freeMany);
											}
										}
										else
										{
                                            result = var_value.getResult(SET, ref iniGame.otc, v.bo[1]);
                                        }
									}
									else
									{
										if (SET)
										{
											// open and close only set an event flag and return
											// empty text; event can set it from the third argument
											// and always returns it.
											iniGame.events[v.s1] = false;
										}
									}
								}
								else
								{
									if (SET)
									{
										iniGame.events[v.s1] = true;
									}
								}
							}
							else
							{
								if (SET)
								{
									iniGame.events[v.s1] = v.bo[2];
								}
								result = string.Format("{0}", iniGame.events[v.s1]);
							}
						}
						else
						{
							result = var_value.getResult(SET, ref iniGame.story_if, v.bo[1]);
						}
					}
					else
					{
                        result = var_value.getResult(SET, ref iniGame.uh_tts, v.bo[1]);
                    }
				}
				else
				{
					// volume passes the channel name and a whole-number level to iniVolume, which
					// also gets the SET flag.
					result = string.Format("{0}", GameScripts.iniVolume(v.s1, (int)number.parse_long(v.s2), SET));
				}
			}
			// The ini file is written after every call, including plain reads and unmatched keys.
			storage.save<iniGame>("data\\ini.dat", GameScripts.IniSettings, "");
			return result;
		}
		/// <summary>
		/// Reads or sets a flag on one cell of the current map's path grid, with x from s1, y from
		/// s2 and the new value from s3.
		/// </summary>
		public static string map_use(string value, string symbol, bool SET = true)
		{
			string result = "";
			ArgSplitter args = new ArgSplitter(value, symbol, 0.0);
			map_obj[,] path = GameScripts.SaveState.map.path;
			int x = (int)number.parse_long(args.s1);
			int y = (int)number.parse_long(args.s2);
			// Coordinates outside the grid in either dimension return empty text before the grid
			// is indexed.
			if (x > path.GetLength(0) - 1 || y > path.GetLength(1) - 1 || x < 0 || y < 0)
			{
				return "";
			}
			map_obj cell = path[x, y];
			if (cell == null)
			{
				// A read on an empty cell uses a new map_obj that is not stored, so it returns
				// that object's defaults and the grid stays unchanged; a write stores the new cell
				// in the grid.
				cell = new map_obj();
				if (SET)
				{
					path[x, y] = new map_obj();
					cell = path[x, y];
				}
			}
			string s0 = args.s0;
			if (s0 != null)
			{
				if (!(s0 == "hinder"))
				{
					if (s0 == "bump")
					{
						if (SET)
						{
							cell.bump = args.s3;
						}
						result = cell.bump;
					}
				}
				else
				{
					if (SET)
					{
						// StringUtil.tf turns the text argument into the hinder flag.
						cell.hinder = StringUtil.tf(args.s3);
					}
                    result = string.Format("{0}", cell.hinder);
				}
			}
			return result;
		}
		/// <summary>
		/// Looks up the clock in the save state whose label equals v.s1.
		/// </summary>
		public static string get_timers(string value, string symbol, bool SET)
		{
			string result = "";
			ArgSplitter v = new ArgSplitter(value, symbol, 0.0);
			clock clock = GameScripts.FindEntry<clock>(GameScripts.SaveState.time, "", (clock timer) => timer.label == v.s1);
			// "now" is the only key handled here; every other key, and a label no clock has,
			// returns empty text.
			if (v.s0 == "now")
			{
                result = string.Format("{0}", clock?.getLine());
            }
			return result;
		}
		/// <summary>
		/// Adds, removes or clears voice signs on the current map; it always returns empty text.
		/// For add, s1 is the label, s2 and s3 the position, s4 the length and s5 the voice.
		/// </summary>
		public static string getSign(string value, string symbol, bool SET)
		{
			string result = "";
			ArgSplitter v = new ArgSplitter(value, symbol, 0.0);
			GameMap mo = GameScripts.SaveState.map;
			int x = (int)number.parse_long(v.s2);
			int y = (int)number.parse_long(v.s3);
			string s0 = v.s0;
			if (s0 != null)
			{
				if (!(s0 == "add"))
				{
					if (!(s0 == "remove"))
					{
						if (s0 == "clear")
						{
							mo.sign_clear_bf();
							mo.voice_sign?.Clear();
						}
					}
					else
					{
						// remove stops the matching sign's timer before dropping it; a label no
						// sign has is ignored.
						Position xy = GameScripts.FindEntry<Position>(mo.voice_sign, v.s1, (Position z) => z.label == v.s1);
						if (xy != null)
						{
							xy.tm?.stop();
							mo.voice_sign.Remove(xy);
						}
					}
				}
				else
				{
					Position xy = new Position(x, y);
					xy.label = v.s1;
					xy.length = (int)number.parse(v.s4);
					xy.voice = v.s5;
					xy.setClockSign();
					xy.func_tf = true;
					if (mo.voice_sign == null)
					{
						mo.voice_sign = new List<Position>();
					}
					// A sign with the same label is stopped, marked off with func_tf and replaced
					// at its own index, so one entry stays per label and the list order is kept.
					Position old = GameScripts.FindEntry<Position>(mo.voice_sign, v.s1, (Position z) => z.label == v.s1);
					if (old == null)
					{
						mo.voice_sign.Add(xy);
					}
					else
					{
						old.tm?.stop();
						old.func_tf = false;
						mo.voice_sign[mo.voice_sign.IndexOf(old)] = xy;
					}
					// bfVoiceSign runs after every add, whether the sign was new or replaced an
					// old one.
					mo.bfVoiceSign(null);
				}
			}
			return result;
		}
	}
}

/*
 * One plot line parsed from text, with Use to play it: speech, sounds, music, a logged story
 * entry, an optional typing sound per character, the line's commands, and then an optional timed
 * advance to the next line. bf_roll runs until it reaches the end of the text or until
 * PlotScript.move clears roll.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace 流光游戏编辑器
{
    [Serializable]
    public class plot_obj
    {
        public string data;

        public string text = "";

        public List<string> wave = new List<string>();

        public string voice;

        [NonSerialized]
        public bool roll;

        public string bgm;

        public string background;

        public string[] ways = new string [1];

        /// <summary>
        /// Segments after the first symbol1 become ways, the commands that Use runs. The first
        /// segment splits at "~": its first piece holds text, voice, bgm and background separated
        /// by symbol2. The later pieces become wave, where wave[0] is an auto-advance delay in
        /// milliseconds, wave[1] a dubbing sound and wave[2] a roll setting.
        /// </summary>
        public plot_obj(string data, string symbol1 = "#",string symbol2="\t")
        {
            this.data = data;
            string[] segments = StringUtil.wbh(data, symbol1);
            string[] commands = new string[segments.Length - 1];
            for (int i = 1; i < segments.Length; i++)
            {
                commands[i - 1] = segments[i];
            }
            ways = commands;
            string[] timing = StringUtil.wbh(segments[0], "~", 5);
            wave = timing.ToList();
            wave.RemoveAt(0);
            string[] fields = StringUtil.wbh(timing[0], symbol2, 5);
            text = fields[0];
            voice = fields[1];
            bgm = fields[2];
            background = fields[3];
        }

        public async void Use()
        {
            if (GameScripts.SaveState.story_plot == null)
            {
                GameScripts.SaveState.story_plot = new List<Tuple<string, string, string, string, string>>();
            }
            string text = this.text;
            text = GameScripts.replace(text);
            if (!string.IsNullOrEmpty(text))
            {
                GameScripts.SaveState.plotSay = text;
            }
            // The entry is logged only when story_if is set and the ifno check on the five values
            // is false; the tuple holds text, voice, bgm, background and dubbing, in that order.
            if (!StringUtil.ifno(text, voice, bgm, background, wave[1]) && GameScripts.IniSettings.story_if)
            {
                GameScripts.SaveState.story_plot.Add(new Tuple<string, string, string, string, string>(text, voice, bgm, background, wave[1]));
            }
            GameScripts.SpeakText(text);
            // The sound falls back from the line's voice to the save's plot_default_voice and then
            // to plot\plot.ogg.
            if (!string.IsNullOrEmpty(voice))
            {
                GameScripts.PlaySound("plot\\" + voice, 0.0, 0.0, false);
            }
            else if (string.IsNullOrEmpty(GameScripts.SaveState.plot_default_voice))
            {
                GameScripts.PlaySound("plot\\plot.ogg", 0.0, 0.0, false);
            }
            else
            {
                GameScripts.PlaySound("plot\\" + GameScripts.SaveState.plot_default_voice, 0.0, 0.0, false);
            }
            if (bgm != "")
            {
                GameScripts.PlayBgm(bgm);
            }
            if (background != "")
            {
                GameScripts.PlayLoop(background);
            }
            if (wave[1] != "")
            {
                GameScripts.PlayDubbing(wave[1]);
            }
            // Pads wave with three empty entries so that the wave[2] read below has an entry when
            // the line had few "~" pieces.
            if (wave.Count < 10)
            {
                for (int i = 3; i < 6; i++)
                {
                    wave.Add("");
                }
            }
            // The roll setting comes from this line first, then from the save state, then from the
            // game.
            if (!string.IsNullOrEmpty(wave[2]))
            {
                bfRoll(text, wave[2]);
            }
            else if (!string.IsNullOrEmpty(GameScripts.SaveState.plotRoll))
            {
                bfRoll(text, GameScripts.SaveState.plotRoll);
            }
            else if (!string.IsNullOrEmpty(GameScripts.Game.plotRoll))
            {
                bfRoll(text, GameScripts.Game.plotRoll);
            }
            await GameScripts.action(ways);
            // int.Parse throws on text that is not an integer. The delay and the advance go
            // through SaveState.plot, so they act on the plot currently held in the save.
            if (wave[0] != "")
            {
                await GameScripts.SaveState.plot.delay(int.Parse(wave[0]));
                GameScripts.SaveState.plot.move(1);
            }
        }

        /// <summary>
        /// value splits at "+" into a voice, a step in milliseconds and a pitch, with an empty step
        /// or pitch defaulting to 80 and 0. For example, "a.ogg+50" rolls a.ogg every 50 ms at
        /// pitch 0.
        /// </summary>
        public void bfRoll(string say, string value)
        {
            ArgSplitter args = new ArgSplitter(value, "+");
            args[1] = StringUtil.no_default(args[1], "80");
            args[2] = StringUtil.no_default(args[2], "0");
            bf_roll(say, args[0], (int)number.parse_long(args[1]), number.parse(args[2]));
        }

        /// <summary>
        /// Punctuation gets no sound but still takes one step, so a 10-character line at 80 ms
        /// takes about 800 ms. A cleared roll ends the loop at the next character.
        /// </summary>
        public async void bf_roll(string text, string voice, int length, double pitch)
        {
            GameScripts.ReserveChannel.free();
            roll = true;
            int num = 0;
            while (num < text.Length)
            {
                char c = text[num];
                if (roll)
                {
                    if (!char.IsPunctuation(c))
                    {
                        GameScripts.ReserveChannel.bf(GameScripts.prefixs() + "sound\\plot\\" + voice);
                        GameScripts.ReserveChannel.tone(pitch);
                    }
                    await Task.Delay(length);
                    num++;
                    continue;
                }
                break;
            }
        }
    }
}

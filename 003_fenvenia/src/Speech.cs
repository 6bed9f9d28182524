/*
 * Routes text to one of several speech back ends chosen by a short key held in Settings.sl.
 * LoadSettings restores that key from api\tts.ini, and setVoice picks it, saves it and initializes
 * the matching engine. say dispatches on that key, while show picks a back end by which start()
 * check succeeds. The two birth flags make SpeakVvtts and SpeakZdsr initialize their engine on
 * first use when birth() has not run.
 */
using System.Speech.Synthesis;
using 流光游戏隐情;

namespace EditorTools
{
    public class tts
    {
        /// <summary>
        /// Shared by every method here; LoadSettings may replace it with the stored copy, and
        /// setVoice writes the chosen key into it before saving.
        /// </summary>
        static internal SpeechSettings Settings = new SpeechSettings();

        /// <summary>
        /// Set by birth or by the first call of the matching Speak method, so later calls skip
        /// initialization.
        /// </summary>
        static private bool vvtts_birth = false;
        static private bool zdsr_birth = false;
        public static void birth()
        {
            ZdsrSpeech.birth();
            zdsr_birth = true;
            VvttsSpeech.birth(true);
            vvtts_birth = true;
        }


        public static void SpeakVvtts(string text)
        {
            if (!vvtts_birth)
            {
                VvttsSpeech.birth(true);
                vvtts_birth = true;
            }
            VvttsSpeech.speak(text);
        }

        public static void SpeakZdsr(string text)
        {
            if (!zdsr_birth)
            {
                ZdsrSpeech.birth();
                zdsr_birth = true;
            }
            ZdsrSpeech.speak(text);
        }


        /// <summary>
        /// 讯飞朗读
        /// </summary>
        /// <param name="text"></param>
        public static void aiSound(string text)
        {
            XunfeiSpeech.speech(text);
        }

        /// <summary>
        /// nvda
        /// </summary>
        /// <param name="say"></param>
        public static void SpeakNvda(string say)
        {
            NVDA.speech(say);
            NVDA.braille(say);
        }

        /// <summary>
        /// 呈现语音
        /// </summary>
        /// <param name="say"></param>
        public static void show(string say)
        {
            // Checks back ends in a fixed order: ZdsrSpeech first, then NVDA, and falls back to
            // VvttsSpeech when neither start() returns true; Settings.sl is ignored here.
            if (ZdsrSpeech.start())
            {
                SpeakZdsr(say);
            }
            else if (NVDA.start())
            {
                SpeakNvda(say);
                NVDA.braille(say);
            }
            else
            {
                SpeakVvtts(say);
            }
        }
        /// <summary>
        /// 保存语音设置
        /// </summary>
        public static void SaveSettings()
        {
            // The path is relative, so the file is resolved against the process's current
            // directory.
            storage.save<SpeechSettings>("api\\tts.ini", Settings);
        }


        /// <summary>
        /// 读取语音
        /// </summary>
        public static void LoadSettings()
        {
            // With no stored file the field's initial settings stay; setVoice then runs with the
            // stored key and prompts the user if that key is empty.
            if (System.IO.File.Exists("api\\tts.ini"))
            {
                Settings = storage.read<SpeechSettings>("api\\tts.ini");
            }
            setVoice(Settings.sl);
        }


        /// <summary>
        /// sapi5方
        /// </summary> 
        public static void sapi5(string text)
        {
            // Queued asynchronous output is cancelled first, so new text is not spoken after
            // earlier text.
            SapiSpeech.sn.SpeakAsyncCancelAll();
            SapiSpeech.speech(text);
        }

        /// <summary>
        /// 设置语音
        /// </summary>
        public static void setVoice(string sl = "")
        {
            // An empty key opens a selection list defaulting to its first entry;
            // Settings.conversion turns the picked label into the key that is stored and saved.
            if (sl == "")
            {
                sl = window.combo("讯飞\tUniversalSpeech\t心意\tsapi\t之多云\t争渡\tnvda\t保益", "讯飞", "\t", "请选择");
                sl = Settings.conversion(sl);
                Settings.sl = sl;
                SaveSettings();
            }
            else
            {
                Settings.sl = sl;
                SaveSettings();
            }



            // Only these keys get setup; any other key, such as "nvda" or "us", is stored and
            // nothing else happens.
            switch (sl)
            {


                case "xf":
                    XunfeiSpeech.birth();
                    break;

                case "zdcl":
                    ZdCloudSpeech.Initial("YOUR_ZDCLOUD_APP_ID", "YOUR_ZDCLOUD_APP_KEY");
                    ZdCloudSpeech.Initial("YOUR_ZDCLOUD_APP_ID", "YOUR_ZDCLOUD_APP_KEY");
                    break;


                case "zdsr":
                    ZdsrSpeech.birth();
                    break;

                case "sapi":
                    SapiSpeech.birth();
                    break;

                case "xytts":
                    VvttsSpeech.birth(true);
                    break;
                case "by":
                    BoyControl.birth();
                    break;

            }



        }
        /// <summary>
        /// 一键朗读
        /// </summary>
        /// <param name="text"></param>
        /// <param name="sl"></param>
        public static void say(string text, string sl = "")
        {
            // An empty sl falls back to the saved key; an unknown key matches no case and nothing
            // is spoken.
            if (sl == "")
            {
                sl = Settings.sl;
            }

            switch (sl)
            {

                case "sapi":
                    sapi5(text);
                    break;

                case "xf":
                    aiSound(text);
                    break;

                case "zdsr":
                    ZdsrSpeech.speak(text);
                    break;

                case "nvda":
                    NVDA.speech(text);
                    NVDA.braille(text);
                    break;

                case "zdcl":
                    ZdCloudSpeech.SpeakAsync(text, true);
                    break;

                case "xytts":
                    VvttsSpeech.speak(text);
                    break;
                case "us":
                case "universalSpeech":

                    UniversalSpeech.SpeechSay(text, true);
                    break;
                case "by":
                    BoyControl.speak(text);
                    break;
            }
        }
    }
}

// Stand-ins for the speech bridges that 003_fenvenia/src/Speech.cs calls (namespace 流光游戏隐情):
// the screen readers 争渡 (ZDSR), NVDA and 保益 (BoyControl), the engines 心意 (VVTTS), SAPI,
// 讯飞 (Xunfei), the 之多云 cloud service and UniversalSpeech. Their host programs do not exist
// here, so each one "speaks" by writing one line, its name and the text, to standard output
// (e.g. "[nvda] 你好"). Only the members Speech.cs and total.cs call exist. XunfeiSpeech goes
// through 002's Dotnet.Speech.AISound (whose native library prints the text). SapiSpeech does
// not touch System.Speech, which Mono lacks.
using System;
using Dotnet.Speech;

namespace 流光游戏隐情
{
    /// <summary>Whether a process of that name runs (how a screen reader is found).</summary>
    static class Running
    {
        public static bool Runs(string name)
        {
            try
            {
                return System.Diagnostics.Process.GetProcessesByName(name).Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class ZdsrSpeech
    {
        public static void birth() { }
        public static void speak(string text) { Console.WriteLine("[zdsr] " + text); }
        public static bool start() { return Running.Runs("ZDSRMain"); }
    }

    public static class VvttsSpeech
    {
        public static void birth(bool value) { }
        public static void speak(string text) { Console.WriteLine("[vvtts] " + text); }
    }

    public static class XunfeiSpeech
    {
        /// <summary>Touching AISound runs its initialisation; a voice id of -1 means it failed.</summary>
        public static void birth()
        {
            if (AISound.GetVoice() < 0)
                Console.Error.WriteLine("[xunfei] AISound did not initialise");
        }
        public static void speech(string text) { AISound.Speak(text, false); }
    }

    public static class NVDA
    {
        public static void speech(string text) { Console.WriteLine("[nvda] " + text); }
        public static void braille(string text) { Console.WriteLine("[nvda braille] " + text); }
        public static bool start() { return Running.Runs("nvda"); }
    }

    /// <summary>The stand-in's own synthesizer object: speech is written at once, so there is nothing to cancel or release.</summary>
    public class SapiVoice
    {
        public void SpeakAsyncCancelAll() { }
        public void Dispose() { }
    }

    public static class SapiSpeech
    {
        public static SapiVoice sn = new SapiVoice();
        public static void birth() { }
        public static void speech(string text) { Console.WriteLine("[sapi] " + text); }
    }

    public static class ZdCloudSpeech
    {
        private static bool ready;
        /// <summary>Placeholder credentials ("YOUR_..." or empty) are refused, and then nothing is spoken.</summary>
        public static void Initial(string appId, string appKey)
        {
            ready = !(string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(appKey) || appId.StartsWith("YOUR_") || appKey.StartsWith("YOUR_"));
            if (!ready)
                Console.Error.WriteLine("[zdcloud] app id/key refused");
        }
        public static void SpeakAsync(string text, bool interrupt)
        {
            if (ready)
                Console.WriteLine("[zdcloud] " + text);
        }
    }

    public static class UniversalSpeech
    {
        public static void SpeechSay(string text, bool interrupt) { Console.WriteLine("[universalspeech] " + text); }
    }

    public static class BoyControl
    {
        public static void birth() { }
        public static void speak(string text) { Console.WriteLine("[boy] " + text); }
    }
}

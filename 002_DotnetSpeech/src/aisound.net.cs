/*
 * Wraps the native aisound.dll text-to-speech engine and the winmm wave-out device list in one
 * static class for .NET callers. A static constructor initializes the engine once and pushes the
 * default voice, speed, volume, pitch and output device into it. After that, each setter checks
 * its range, forwards the value to the engine and caches it, and each getter returns the cached
 * value rather than asking the engine. Speak either passes text straight to the engine or chains
 * it onto the Waiting task. Stop uses the Gate lock and the Stops counter to cancel text that is
 * still queued.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
namespace Dotnet.Speech
{
    /// <summary>
    /// Every member is static, so all callers share one engine state, and the cached fields can be
    /// changed from several threads at once.
    /// </summary>
    public static class AISound
    {
        /// <summary>
        /// 初始化过
        /// </summary>
        static bool IsInited = false;
        /// <summary>
        /// 暂停过
        /// </summary>
        static bool IsPaused = false;
        /// <summary>
        /// 活动VID
        /// </summary>
        static int VoiceID = 0;
        /// <summary>
        /// 活动Speed
        /// </summary>
        static int Speed = 75;
        /// <summary>
        /// 活动Volume
        /// </summary>
        static int Volume = 75;
        /// <summary>
        /// 活动Pitch
        /// </summary>
        static int Pitch = 50;
        /// <summary>
        /// 活动工作点
        /// </summary>
        static int Device = -1;
        /// <summary>
        /// 等待中的朗读，后一段接在前一段之后
        /// </summary>
        static Task Waiting = Task.FromResult(0);
        /// <summary>
        /// Stop的次数，等待中的朗读在其间有Stop时不再朗读
        /// </summary>
        static int Stops = 0;
        /// <summary>
        /// 等待中的朗读与Stop不同时进行
        /// </summary>
        static readonly object Gate = new object();
        /// <summary>
        /// AI Speech
        /// </summary>
        [DllImport("aisound.dll", EntryPoint = "InitTTS")]
        static extern bool AISound_InitTTS(int ver);
        /// <summary>
        /// Each of these imports maps an engine entry point by name. Several public methods call
        /// the engine even when IsInited is false, and any exception the call raises is caught
        /// there.
        /// </summary>
        [DllImport("aisound.dll", EntryPoint = "GetVoiceCount")]
        static extern int AISound_GetVoiceCount();
        [DllImport("aisound.dll", EntryPoint = "GetVoiceName", CharSet = CharSet.Unicode)]
        static extern void AISound_GetVoiceName(int vid, StringBuilder voiceName);
        [DllImport("aisound.dll", EntryPoint = "SetParam")]
        static extern void AISound_SetParam(int type, int value);
        [DllImport("aisound.dll", EntryPoint = "IsSpeaking")]
        static extern bool AISound_IsSpeaking();
        [DllImport("aisound.dll", EntryPoint = "Speak", CharSet = CharSet.Unicode)]
        static extern void AISound_Speak(string text);
        [DllImport("aisound.dll", EntryPoint = "Stop")]
        static extern void AISound_Stop();
        [DllImport("aisound.dll", EntryPoint = "Pause")]
        static extern void AISound_Pause();
        [DllImport("aisound.dll", EntryPoint = "Resume")]
        static extern void AISound_Resume();
        /// <summary>
        /// Windows API
        /// </summary>
        /// <returns></returns>
        [DllImport("winmm.dll", EntryPoint = "waveOutGetNumDevs")]
        private static extern int waveOutGetNumDevs();
        /// <summary>
        /// Reads the capabilities of the wave-out device with the given index into WAVEOUTCAPS. The
        /// size argument must match the marshalled size of that struct.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveOutGetDevCapsA", CharSet = CharSet.Unicode)]
        private static extern int waveOutGetDevCapsA(IntPtr uDeviceID,
            ref WAVEOUTCAPS pwoc, uint cbwoc);
        /// <summary>
        /// 初始化类库
        /// </summary>
        static AISound()
        {
            // Runs once, on first use of the class. If aisound.dll cannot be loaded, the P/Invoke
            // call throws, and the catch leaves the engine marked uninitialized.
            try
            {
                IsInited = AISound_InitTTS(1);
                if (IsInited)
                {
                    // The setters are called only after a successful init. They copy the field
                    // defaults into the engine so that the cached fields and the engine agree from
                    // the start.
                    SetVoice(VoiceID);
                    SetSpeed(Speed);
                    SetVolume(Volume);
                    SetPitch(Pitch);
                    // With no argument this selects -1, the Windows default output device.
                    SetAudioDevice();
                }
            }
            catch (Exception ex)
            {
                IsInited = false;
            }
        }
        /// <summary>
        /// 获取活动工作点
        /// </summary>
        /// <returns>返回工作点，如果类库无法初始化，返回-1</returns>
        public static int GetAudioDevice()
        {
            if (!IsInited)
            {
                return -1;
            }
            else
            {
                // This is the cached value set by the last accepted SetAudioDevice call, not a
                // value read back from the engine.
                return Device;
            }
        }
        /// <summary>
        /// 设置活动工作点 (注意：这个指的是输出的设备，如扬声器、耳机等)
        /// </summary>
        /// <param name="aid">工作点，是一个大于等于-1的整数，其中-1表示使用Windows默认工作点，非-1的数字将优先 (注意：aid是从0开始的)</param>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool SetAudioDevice(int aid = -1)
        {
            try
            {
                // The valid range is -1 up to one less than the device count. For example, with 2
                // devices the values -1, 0 and 1 are accepted and 2 is rejected, so the engine and
                // the field stay unchanged.
                if (aid < -1 || aid >= waveOutGetNumDevs())
                {
                    return false;
                }
                AISound_SetParam(4, aid);
                // The field changes only after the native call returns without throwing.
                Device = aid;
                // When the engine was never initialized, the native call is still made and the
                // field is still updated, but the method returns false.
                return IsInited;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 获取活动发音人标识
        /// </summary>
        /// <returns>返回发音人标识，如果类库无法初始化，返回-1</returns>
        public static int GetVoice()
        {
            if (!IsInited)
            {
                return -1;
            }
            else
            {
                return VoiceID;
            }
        }
        /// <summary>
        /// 设置活动发音人标识
        /// </summary>
        /// <param name="vid">发音人标识，是一个大于等于0的整数</param>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool SetVoice(int vid = 0)
        {
            try
            {
                // The voice count is queried on every call. With 3 voices only 0, 1 and 2 pass,
                // and anything else returns false before the engine is touched.
                if (vid < 0 || vid >= AISound_GetVoiceCount())
                {
                    return false;
                }
                AISound_SetParam(0, vid);
                VoiceID = vid;
                return IsInited;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 获取活动语速
        /// </summary>
        /// <returns>返回语速，如果类库无法初始化，返回-1</returns>
        public static int GetSpeed()
        {
            if (!IsInited)
            {
                return -1;
            }
            else
            {
                return Speed;
            }
        }
        /// <summary>
        /// 设置活动语速
        /// </summary>
        /// <param name="speed">语速，是一个大于等于0、小于等于100的整数</param>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool SetSpeed(int speed = 75)
        {
            try
            {
                // The range is 0 to 100 inclusive. A value of 101 returns false, and neither the
                // engine nor Speed changes.
                if (speed < 0 || speed > 100)
                {
                    return false;
                }
                AISound_SetParam(1, speed);
                Speed = speed;
                return IsInited;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 获取活动音量
        /// </summary>
        /// <returns>返回音量，如果类库无法初始化，返回-1</returns>
        public static int GetVolume()
        {
            if (!IsInited)
            {
                return -1;
            }
            else
            {
                return Volume;
            }
        }
        /// <summary>
        /// 设置活动音量
        /// </summary>
        /// <param name="volume">音量，是一个大于等于0、小于等于100的整数</param>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool SetVolume(int volume = 75)
        {
            try
            {
                // Volume uses the same inclusive 0 to 100 range, and a rejected value leaves both
                // the engine and the field untouched.
                if (volume < 0 || volume > 100)
                {
                    return false;
                }
                AISound_SetParam(2, volume);
                Volume = volume;
                return IsInited;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 获取活动音调
        /// </summary>
        /// <returns>返回音调，如果类库无法初始化，返回-1</returns>
        public static int GetPitch()
        {
            if (!IsInited)
            {
                return -1;
            }
            else
            {
                return Pitch;
            }
        }
        /// <summary>
        /// 设置活动音调
        /// </summary>
        /// <param name="pitch">音调，是一个大于等于0、小于等于100的整数</param>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool SetPitch(int pitch = 50)
        {
            try
            {
                // Pitch also accepts 0 to 100 inclusive, and a rejected value never reaches the
                // engine.
                if (pitch < 0 || pitch > 100)
                {
                    return false;
                }
                AISound_SetParam(3, pitch);
                Pitch = pitch;
                return IsInited;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 给定一段文本，使用文本转语音功能把文本读出来
        /// </summary>
        /// <param name="text">文本内容，以Unicode文本形式出现，请注意编码问题</param>
        /// <param name="wait">为true时，若正在朗诵，则等待其结束后再朗读</param>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool Speak(string text, bool wait = true)
        {
            try
            {
                // Queues the text only when asked to wait and the engine is busy or earlier text is
                // still waiting. Otherwise the text goes straight to the engine.
                if (wait && (AISound_IsSpeaking() || !Waiting.IsCompleted))
                {
                    // The method returns at once. The result reflects only the state at call time,
                    // not whether the queued text was later spoken. Each queued text starts waiting
                    // only after the one before it was done, and is dropped if Stop came between.
                    int stops = Stops;
                    // ContinueWith makes each queued text wait for the one queued before it, which
                    // keeps queued texts in call order. Exceptions thrown inside this continuation
                    // are not caught by the surrounding catch; they end up in the Waiting task.
                    Waiting = Waiting.ContinueWith(t =>
                    {
                        do
                        {
                            // The loop sleeps at least once, so even a queued text whose engine is
                            // already idle starts about 250 ms later.
                            System.Threading.Thread.Sleep(250);
                        } while (AISound_IsSpeaking());
                        // Holding Gate makes the check of Stops and the speak one step for Stop. A
                        // Stop either comes before the check and drops this text, or it comes
                        // after the speak and halts it.
                        lock (Gate)
                        {
                            if (stops != Stops)
                            {
                                return;
                            }
                            AISound_Speak(text);
                            IsPaused = false;
                        }
                    });
                }
                else
                {
                    // With wait set to false the text goes straight to the engine, even while
                    // other text is queued. The queued text still plays later, once the engine
                    // reports idle.
                    AISound_Speak(text);
                    IsPaused = false;
                }
                return IsInited;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 获取所有的发音人，以字符串形式返回
        /// </summary>
        /// <returns>返回所有发音人，如果类库无法初始化，返回0个发音人</returns>
        public static string[] GetAllVoices()
        {
            try
            {
                if (!IsInited)
                {
                    return new string[0];
                }
                else
                {
                    // The array length comes from the engine's voice count, so index i here is the
                    // same vid that SetVoice accepts.
                    string[] allVoices = new string[AISound_GetVoiceCount()];
                    for (int i = 0; i < allVoices.Length; i++)
                    {
                        // The buffer is sized for 32 characters, and the native call writes the
                        // voice name into it.
                        StringBuilder str = new StringBuilder(32);
                        AISound_GetVoiceName(i, str);
                        // A fixed label is added in front of each name. The returned strings are
                        // therefore display names only, and the vid is their position in the
                        // array.
                        allVoices[i] = "[讯飞 (AISound)]" + str.ToString();
                    }
                    return allVoices;
                }
            }
            catch (Exception e)
            {
                return new string[0];
            }
        }
        /// <summary>
        /// 停止当前的朗读内容 (注意：无论是Speak或者Pause状态下，Stop都是生效的)
        /// </summary>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool Stop()
        {
            try
            {
                // Works both while speaking and while paused, and always clears the paused flag.
                // Text still waiting is dropped, and text queued later no longer waits behind it.
                lock (Gate)
                {
                    Stops++;
                    Waiting = Task.FromResult(0);
                }
                // The native stop runs outside the lock. It halts whatever the engine is currently
                // playing, while the lock above has already made pending continuations skip their
                // text.
                AISound_Stop();
                IsPaused = false;
                return IsInited;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 暂停当前的朗读内容
        /// </summary>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool Pause()
        {
            try
            {
                AISound_Pause();
                // The flag only records that a pause was requested. GetStatus reports Paused only
                // while the engine also still says it is speaking.
                IsPaused = true;
                return IsInited;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 暂停后的继续朗读 (注意：如果在Speaking中调用resume，或者在停止的状态下调用resume，都无法继续朗读，因为已经找不到朗读对象)
        /// </summary>
        /// <returns>如果设置成功，返回true，否则返回false</returns>
        public static bool Resume()
        {
            try
            {
                AISound_Resume();
                // The flag is cleared whether or not the engine actually had paused text to
                // resume.
                IsPaused = false;
                return IsInited;
            }
            catch(Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 获取朗读状态
        /// </summary>
        /// <returns>如果设置成功，返回SpeechStatus.Speaking，如果是暂停中，返回SpeechStatus.Paused，已完成(或停止)返回SpeechStatus.Stopped，否则返回SpeechStatus.Unknown</returns>
        public static SpeechStatus GetStatus()
        {
            try
            {
                // IsSpeaking is called again in the next branch, so each status check may make two
                // native calls. A paused flag left set after speech has ended reads as Stopped.
                if(IsPaused && AISound_IsSpeaking())
                {
                    //暂停了
                    return SpeechStatus.Paused;
                }
                else if(AISound_IsSpeaking())
                {
                    //在说 
                    return SpeechStatus.Speaking;
                }
                else
                {
                    //停止了
                    return SpeechStatus.Stopped;
                }
            }
            catch(Exception e)
            {
                // The most likely cause of an exception here is that the engine library could not
                // be called.
                return SpeechStatus.Unknown;
            }
        }
        /// <summary>
        /// 获取所有的音频输出设备
        /// </summary>
        /// <returns>返回这些设备的列表，如果没有搜索到，返回空集</returns>
        public static string[] GetAllAudioOutputDevices()
        {
            try
            {
                // With zero devices this gives an empty array. Each index matches the aid that
                // SetAudioDevice accepts for the same device.
                string[] allAudioOutputDevices = new string[waveOutGetNumDevs()];
                for (int i = 0; i < allAudioOutputDevices.Length; i++)
                {
                    WAVEOUTCAPS woc = new WAVEOUTCAPS();
                    // The loop index is passed as the device identifier. The return code is not
                    // checked, so the name is whatever szPname holds after the call.
                    waveOutGetDevCapsA(new IntPtr(i), ref woc, (uint)Marshal.SizeOf(woc));
                    allAudioOutputDevices[i] = woc.szPname;
                }
                return allAudioOutputDevices;
            }
            catch(Exception e)
            {
                return new string[0];
            }
        }
    }
    /// <summary>
    /// 朗读相关状态
    /// </summary>
    public enum SpeechStatus : sbyte
    {
        /// <summary>
        /// 不支持或者未知
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// 停止
        /// </summary>
        Stopped = 0,
        /// <summary>
        /// 朗读中
        /// </summary>
        Speaking = 1,
        /// <summary>
        /// 暂停的
        /// </summary>
        Paused = 3
    }
    /// <summary>
    /// The field order must match the native capabilities structure field for field, because the
    /// struct is marshalled in declaration order.
    /// </summary>
    internal struct WAVEOUTCAPS
    {
        public short wMid;
        public short wPid;
        public int vDriverVersion;
        /// <summary>
        /// The name is marshalled as an inline buffer of 32 characters. It is not a pointer, so the
        /// struct's size and offsets depend on this SizeConst.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String szPname;
        public uint dwFormats;
        public short wChannels;
        public short wReserved;
    }
}

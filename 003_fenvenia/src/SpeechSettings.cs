/*
 * Holds the chosen speech engine code in sl and turns engine names shown in a menu into short
 * codes.
 */
using System;

namespace EditorTools
{
    /// <summary>
    /// 语音设置
    /// </summary>
    [Serializable]
    public class SpeechSettings
    {
        /// <summary>
        /// 语音引擎代码
        /// </summary>
        public string sl = "";

        /// <summary>
        /// 菜单中的引擎名称转为引擎代码（sapi、nvda本身就是代码），其他文本原样返回
        /// </summary>
        public string conversion(string name)
        {
            switch (name)
            {
                case "讯飞": return "xf";
                case "UniversalSpeech": return "us";
                case "心意": return "xytts";
                case "之多云": return "zdcl";
                case "争渡": return "zdsr";
                case "保益": return "by";
                // Unknown text is returned unchanged, so running a code through conversion again
                // is harmless. For example, conversion("us") returns "us".
                default: return name;
            }
        }
    }
}

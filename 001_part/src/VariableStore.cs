/*
 * Keeps serializable named stores of numbers, strings, string arrays and flags. gs_var lets a text
 * command read or write one number in the numeric store, and acts only when the command's first
 * split field is "var".
 */
using System;
using EditorTools;

namespace 流光游戏编辑器
{
    [Serializable]
    public class VariableStore
    {
        public string gs_var(string value, string symbol, bool SET)
        {
            string re = "";
            ArgSplitter word = new ArgSplitter(value, symbol, 0);

            if (word.s0 == "var")
            {
                if (!SET)
                {
                    // On a read, the stored number is rounded using fields 2 and 3 of the split
                    // command and returned as text. A set returns the empty string.
                    re = $"{number.round(varn[word.s1], (int)word.n[2], word.bo[3])}";
                }
                else
                {
                    varn[word.s1] = number.parse(word.s2);
                }
            }
            return re;
        }
        public dicts<string, double> varn = new dicts<string, double>(0);

        public dicts<string, string> vars = new dicts<string, string>("");
        public dicts<string, string[]> array = new dicts<string, string[]>(new string[] {""});
        public dicts<string, bool> Event = new dicts<string, bool>(false);
    }
}

/*
 * Splits one delimited line into a list of fields that callers read or write by index. Any index
 * past the end first pads the list with empty strings through ADD. n and bo convert every field at
 * once. SkipFields works on the unsplit text field, not on Parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EditorTools
{
    public class ArgSplitter
    {
        /// <summary>
        /// The getter turns a negative index into 0. If the index is at or past the last field,
        /// Parts is padded first. So reading index 5 of a two-field line grows Parts to six entries
        /// and returns an empty string.
        /// </summary>
        public string this[int l]
        {
            get
            {
                l = Math.Max(l, 0);
                if (Parts.Count - 1 > l)
                {
                    return Parts[l];
                }
                else
                {
                    ADD(l);
                    return Parts[l];
                }
            }
            set
            {
                ADD(l);
                Parts[l] = value;
            }
        }
        public double[] n
        {
            get
            {
                double[] numbers = new double[Length];
                for (int i = 0; i < Parts.Count; i++)
                {
                    numbers[i] = number.parse(this[i]);
                }
                return numbers;
            }
        }
        public int Length
        {
            get
            {
                return Parts.Count;
            }
        }
        public bool[] bo
        {
            get
            {

                bool[] values = new bool[Parts.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    // Null or empty fields become false and are not passed to StringUtil.tf.
                    if (string.IsNullOrEmpty(Parts[i]))
                    {
                        values[i] = false;
                    }
                    else
                    {
                        values[i] = StringUtil.tf(Parts[i]);
                    }
                }
                return values;
            }
        }
        public string text = "";
        public string symbol = "\t";
        //定义一个泛型链表
        public List<string> Parts = new List<string>();
        private string _s0 = "";
        /// <summary>
        /// The getter pads Parts so the index exists, then copies the field into its private
        /// mirror. The setter writes through the indexer. So the mirror only holds whatever was
        /// last read or written here.
        /// </summary>
        public string s0 { get { ADD(0); _s0 = Parts[0]; return _s0; } set => this[0] = _s0 = value; }
        private string _s1 = "";
        public string s1 { get { ADD(1); _s1 = Parts[1]; return _s1; } set => this[1] = _s1 = value; }
        private string _s2 = "";
        public string s2 { get { ADD(2); _s2 = Parts[2]; return _s2; } set => this[2] = _s2 = value; }
        private string _s3 = "";
        public string s3 { get { ADD(3); _s3 = Parts[3]; return _s3; } set => this[3] = _s3 = value; }
        private string _s4 = "";
        public string s4 { get { ADD(4); _s4 = Parts[4]; return _s4; } set => this[4] = _s4 = value; }
        private string _s5 = "";
        public string s5 { get { ADD(5); _s5 = Parts[5]; return _s5; } set => this[5] = _s5 = value; }
        private string _s6 = "";
        public string s6 { get { ADD(6); _s6 = Parts[6]; return _s6; } set => this[6] = _s6 = value; }
        private string _s7 = "";
        public string s7 { get { ADD(7); _s7 = Parts[7]; return _s7; } set => this[7] = _s7 = value; }
        private string _s8 = "";
        public string s8 { get { ADD(8); _s8 = Parts[8]; return _s8; } set => this[8] = _s8 = value; }
        private string _s9 = "";
        public string s9 { get { ADD(9); _s9 = Parts[9]; return _s9; } set => this[9] = _s9 = value; }
        private string _s10 = "";
        public string s10 { get { ADD(10); _s10 = Parts[10]; return _s10; } set => this[10] = _s10 = value; }
        private string _s11 = "";
        public string s11 { get { ADD(11); _s11 = Parts[11]; return _s11; } set => this[11] = _s11 = value; }
        private string _s12 = "";
        public string s12 { get { ADD(12); _s12 = Parts[12]; return _s12; } set => this[12] = _s12 = value; }
        private string _s13 = "";
        public string s13 { get { ADD(13); _s13 = Parts[13]; return _s13; } set => this[13] = _s13 = value; }
        private string _s14 = "";
        public string s14 { get { ADD(14); _s14 = Parts[14]; return _s14; } set => this[14] = _s14 = value; }
        private string _s15 = "";
        public string s15 { get { ADD(15); _s15 = Parts[15]; return _s15; } set => this[15] = _s15 = value; }
        private string _s16 = "";
        public string s16 { get { ADD(16); _s16 = Parts[16]; return _s16; } set => this[16] = _s16 = value; }

        public ArgSplitter()
        {

        }
        //构造函数
        public ArgSplitter(string text, string symbol, double value = 0)
        {
            this.text = text;
            this.symbol = symbol;
            // The loop includes value, so the separator is appended value+1 times and Split always
            // gives trailing empty fields. For example, a, tab, b with value 0 becomes a, tab, b,
            // tab, which splits to a, b and one empty field. The text field keeps the unpadded
            // input because it is assigned before this loop.
            for (int i = 0; i <= value; i++)
            {
                text += symbol;
            }
            // Each character of symbol is a separator on its own, not the whole string.
            Parts = text.Split(symbol.ToCharArray()).ToList();
        }
        public ArgSplitter(List<string> value)
        {
            // Keeps the caller's list itself, not a copy, so later padding and writes show up in
            // that list.
            Parts = value;
        }
        private void ADD(double l)
        {
            // Adds empty strings until index l exists. A negative l adds nothing.
            while (Parts.Count - 1 < l)
            {
                Parts.Add("");
            }
        }
        public string SkipFields(int value)
        {
            string result = "";
            List<int> indexes = StringUtil.FindIndexes(this.text, symbol[0]);
            if (indexes.Count < value)
            {
                return result;
            }
            // Cuts the text after the value-th position in the list. If the positions are 1 and 3
            // in "a,b,c", value 2 takes the substring from 4, which is "c". Value 0 returns the
            // whole text. A list with fewer than value positions returns an empty string.
            result = value > 0 ? this.text.Substring(indexes[value - 1] + 1) : this.text;
            return result;
        }
    }
}

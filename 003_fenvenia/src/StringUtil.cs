/*
 * Provides general text helpers built around delimiters. They split on a separator that can be
 * escaped with %, pull out the text between paired symbols, and replace each enclosed span with
 * what a caller-supplied function returns. The brace walkers process nested blocks innermost first
 * and then continue after the inserted text. Other helpers fill bracketed templates with random
 * numbers or choices, parse loose boolean text, escape and unescape regex text, probe URLs over
 * HTTP, expand environment variables in paths, join lines into multi-line blocks and format key
 * combinations. The class `now` reads the local clock on each call and the Chinese lunisolar
 * calendar; `UniqueToken` and `SwapTokens` mix its millisecond value with a GUID to build
 * placeholder strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using System.Net.Http;


using Microsoft.VisualBasic;
using Microsoft.Win32;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using Un4seen.Bass;
using NCalc;

namespace EditorTools
{
    /// <summary>
    /// Holds a label together with either a single text or a string array; each constructor sets
    /// one of the two, and only `write` fills in the other. All other members are static and use no
    /// instance state.
    /// </summary>
    [Serializable]
    public class StringUtil
    {
        /// <summary>
        /// 文本
        /// </summary>
        public string label;
        /// <summary>
        /// 文字
        /// </summary>
        public string text;
        /// <summary>
        /// 数组
        /// </summary>
        public string[] array;
        /// <summary>
        /// 对象
        /// </summary>
        public object obj;
        /// <summary>
        /// 文本
        /// </summary>
        /// <param name="label"></param>
        /// <param name="text"></param>
        public StringUtil(string label, string text)
        {
            this.label = label;
            this.text = text;
        }
        /// <summary>
        /// 数组
        /// </summary>
        /// <param name="array"></param>
        /// <param name="label"></param>
        public StringUtil(string label, string[] array)
        {
            this.label = label;
            this.array = array;
        }
        /// <summary>
        /// 写入
        /// </summary>
        public void write()
        {
            // The edited lines returned by `window.writes` replace the array, and the text is then
            // rebuilt from them with \n. After this call, `text` and `array` describe the same
            // content.
            array = window.writes(array, "编辑（" + label + "）");
            text = String.Join("\n", array);
        }
        /// <summary>
        /// 文本换行（特殊字符是%和文本一起）
        /// </summary>
        /// <param name="text"></param>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static string[] wbh(string text, string symbol, int num = 0)
        {
            // Before splitting, every "%" plus separator is hidden behind a fresh token, so an
            // escaped separator stays inside its piece. For example, wbh("a%,b,c", ",") becomes
            // "a<token>b,c", then splits to ["a<token>b","c"], and is restored to ["a,b","c"]; the
            // % is dropped. A "\n" separator gets no escaping.
            string guid = StringUtil.UniqueToken();
            if (symbol != "\n")
            {
                text = text.Replace("%" + symbol, guid);
            }

            // Each extra separator appended here adds one trailing empty element. For example,
            // wbh("a,b", ",", 2) splits "a,b,," into ["a","b","",""].
            for (int i = 0; i < num; i++)
            {
                text += symbol;
            }
            string[] array;
            // `ToCharArray` makes each character of the separator split on its own, so a
            // two-character separator such as "ab" breaks the text at every 'a' and at every 'b',
            // not at the pair.
            array = text.Split(symbol.ToCharArray());

            // 返回时，需要将可能存在的guid换回分隔符
            if (symbol != "\n")
            {
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = array[i].Replace(guid, symbol == null ? "" : symbol);
                }
            }
            return array;
        }
        /// <summary>
        /// 百分比
        /// </summary>
        /// <param name="part"></param>
        /// <param name="whole"></param>
        /// <returns></returns>
        public static string percent(double part, double whole)
        {
            // The cast to long cuts off the fraction instead of rounding. percent(1, 3) gives
            // 33.33, shown as "33%"; percent(2, 3) gives 66.67, shown as "66%".
            return string.Format("{0}%", (long)(part / whole * 100));
        }
        /// <summary>
        /// 填充
        /// </summary>
        /// <param name="text"></param>
        /// <param name="num"></param>
        /// <param name="word"></param>
        /// <returns></returns>
        public static string fill(string text, int num, string word = " ")
        {
            // Appends the whole filler string on each pass, so a longer filler can go past the
            // target: fill("ab", 5, "xy") gives "abxyxy", length 6. Text already at or above num
            // is returned unchanged.
            while (text.Length < num)
            {
                text += word;
            }

            return text;
        }
        /// <summary>
        /// 字符交换
        /// </summary>
        /// <param name="text"></param>
        /// <param name="char1"></param>
        /// <param name="char2"></param>
        /// <returns></returns>
        public static string SwapTokens(string text, string char1, string char2)
        {
            // Swaps through a placeholder so that the second replace cannot undo the first. For
            // SwapTokens("a-b", "a", "b"), "a-b" becomes "T-b", then "T-a", then "b-a". Both
            // tokens are strings of any length, not single characters.
            string tempGuid = string.Format("$[{0}]$", now.Milliseconds()) + Guid.NewGuid().ToString().Replace("-", "");
            text = text.Replace(char1, tempGuid); // 将char1替换为临时GUID
            text = text.Replace(char2, char1);   // 交换char2和char1
            text = text.Replace(tempGuid, char2);        // 将临时GUID替换为char2

            return text;
        }
        public static string UniqueToken()
        {
            // Builds "$[" + current millisecond (0–999) + "]$" followed by the 32 hex digits of a
            // new GUID with dashes removed. `wbh` uses it as a placeholder that normal input is
            // unlikely to contain.
            return string.Format("$[{0}]$", now.Milliseconds()) + Guid.NewGuid().ToString().Replace("-", "");
        }
        /// <summary>
        /// 提取文本
        /// </summary>
        /// <param name="text"></param>
        /// <param name="char1"></param>
        /// <param name="char2"></param>
        /// <returns></returns>
        public static string[] obtain(string text, char char1, char char2)
        {
            // Splitting on both delimiters makes the pieces alternate between outside and inside
            // text, so odd indices hold the enclosed parts when pairs are flat and balanced. For
            // "x[a]y[ ]z[b]", the pieces are x,a,y, ,z,b,"", the odd ones are "a"," ","b", and the
            // blank one is dropped, giving ["a","b"]. Nested or unbalanced delimiters shift this
            // parity.
            List<string> texts = new List<string>();
            foreach (var x in text.Split(new char[] { char1, char2 }).Where((e, i) => i % 2 == 1 && !string.IsNullOrWhiteSpace(e)))
            {
                texts.Add(x);
            }

            return texts.ToArray();
        }
        /// <summary>
        /// 提取文本
        /// </summary>
        /// <param name="text"></param>
        /// <param name="symbol1"></param>
        /// <param name="symbol2"></param>
        /// <returns></returns>
        public static string[] obtain(string text, string symbol1, string symbol2)
        {
            // The symbols go into the pattern unescaped, so characters such as "[" or "(" act as
            // regex syntax unless they are passed through `deregular` first. The lazy group stops
            // at the first closing symbol, and Singleline lets a span cross newlines. For example,
            // obtain("【a】【b,c】", "【", "】") gives ["a","b,c"]. Unlike the char overload, empty
            // spans are kept.
            string regex = symbol1 + "(.*?)" + symbol2;
            List<string> list = new List<string>();

            // 使用正则表达式匹配
            MatchCollection matches = Regex.Matches(text, regex, RegexOptions.Singleline); 
            foreach (Match match in matches)
            {
                list.Add(match.Groups[1].Value);
            }

            return list.ToArray();
        }
        /// <summary>
        /// 正则查找
        /// </summary>
        /// <param name="text"></param>
        /// <param name="regular"></param>
        /// <returns></returns>
        public static List<Match> FindMatches(string text, string regular)
        {
            // Matches with default options, so matching is case-sensitive and "." does not match a
            // newline. Copying the lazy collection into a list runs the search fully and gives the
            // caller `Count` and indexing.
            MatchCollection matches = Regex.Matches(text, regular);
            // 创建一个新的列表，用于存储匹配项
            List<Match> list = new List<Match>();
            // 遍历匹配项
            foreach (Match match in matches)
            {
                // 将匹配项添加到列表中
                list.Add(match);
            }
            // 返回匹配项列表
            return list;
        }
        /// <summary>
        /// Counts non-overlapping matches of the pattern; an invalid pattern throws
        /// ArgumentException from Regex.
        /// </summary>
        public static int find_num(string text, string regular)
        {
            return FindMatches(text, regular).Count;
        }
        /// <summary>
        /// Returns true when the pattern matches at least once anywhere in the text.
        /// </summary>
        public static bool finding(string text, string fi)
        {
            bool result = false;
            if(FindMatches(text,fi).Count != 0)
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Replaces each bracketed "min,max" pair with the number `rand.odds` returns for the two
        /// parsed values. For example, in "hp [1,5]" the span "1,5" splits into "1" and "5", and
        /// "[1,5]" is replaced by the picked number.
        /// </summary>
        public static string sjs(string text, string symbol = ",", Char symbol1 = '[', Char symbol2 = ']')
        {
            // 提取中括号文本，并存入集合中
            string[] array = obtain(text, symbol1, symbol2);
            // 将集合中的每个元素按分隔符拆分，并转换成数字
            for (int i = 0; i < array.Length; i++)
            {
                string[] res = wbh(array[i], symbol,0);
                // A span with no second field, such as "[7]", makes res[1] throw, as does any
                // failure in parsing or picking. The empty catch then leaves that span unchanged.
                try
                {
                    long picked = rand.odds((int)number.parse(res[0]), (int)number.parse(res[1]));
                    // 将集合元素替换进原文本
                    text = text.Replace(string.Format("{0}{1}{2}", symbol1, array[i], symbol2), string.Format("{0}", picked));
                }
                catch { }
            }
            return text;
        }
        /// <summary>
        /// Replaces each 【…】 block with one of its comma-separated choices; a choice can contain a
        /// literal comma written as "%,". A block with a single choice is left as it is, brackets
        /// included.
        /// </summary>
        public static string wbs(string text, string symbol1 = "【", string symbol2 = "】", string comma = ",")
        {
            // 提取中括号文本，并存入集合中
            string[] array = obtain(text, symbol1, symbol2);
            if(array.Length > 0)
            {
                foreach (string item in array)
                {
                    string[] strings = wbh(item, comma);
                    if (strings.Length > 1)
                    {
                        // The pick is the element at the index `rand.sj` returns for the range 0
                        // to Length-1. Every identical block in the text gets the same pick.
                        text = text.Replace(symbol1 + item + symbol2, strings[rand.sj(0, (strings.Length - 1))]);
                    }
                }
            }
            return text;
        }
        /// <summary>
        /// 简体字转化
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToSimplifiedChinese(string text)
        {
            // Uses the Visual Basic runtime conversion from traditional to simplified Chinese
            // characters.
            text = Strings.StrConv(text, VbStrConv.SimplifiedChinese, 0);
            return text;
        }
        public static string textReplace(string text, string value, string newValue)
        {
            // Replaces only when the whole text equals value; a substring is never touched.
            if(text == value)
            {
                text = newValue;
            }
            return text;
        }
        public static bool tf(string text)
        {
            // Negated literals are flipped as text first. After that, the whole-text shorthands
            // "!" and "t" become True and "f" becomes False. For example, tf("!true") gives
            // "false", which parses to false, and tf("t") gives true. "!TRUE" is not rewritten, so
            // it fails to parse and gives false.
            text = text.Replace("!true", "false");
            text = text.Replace("!True", "False");
            text = text.Replace("!false", "true");
            text = text.Replace("!False", "True");
            text = textReplace(text, "!", "True");
            text = textReplace(text, "t", "True");
            text = textReplace(text, "f", "False");

            bool result;
            // 尝试解析文本为布尔值
            if (!bool.TryParse(text, out result))
            {
                // 如果解析失败，则将布尔值设置为false
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Sends each non-blank span between the two characters to waying and puts the result where
        /// the whole delimited span was. waying must be supplied whenever such a span exists; blank
        /// spans are skipped because `obtain` drops them.
        /// </summary>
        public static string replace(string text, char symbol1 = '<', char symbol2 = '>', Func<string, string> waying = null)
        {
            var strings = StringUtil.obtain(text, symbol1, symbol2);
            foreach (string item in strings)
            {
                // 处理每个单词
                text = text.Replace(string.Format("{0}{1}{2}", symbol1, item, symbol2), waying(item));
            }
            return text;
        }
        public static string recursion(string text, string symbol1, string symbol2, Func<string, string> waying)
        {
            // Matches only innermost angle-bracket spans, whose content has no < or >.
            // Regex.Replace makes a single pass and does not rescan its results, so "<a<b>>"
            // becomes "<a" + waying("b") + ">".
            string pattern = @"<([^<>]+?)>";

            // 使用Regex.Replace进行替换
            return Regex.Replace(text, pattern, (match) =>
            {
                string innerContent = match.Groups[1].Value;
                return waying(innerContent);
            });
        }
        /// <summary>
        /// 递归替换函数
        /// </summary>
        /// <param name="text"></param>
        /// <param name="symbol1"></param>
        /// <param name="symbol2"></param>
        /// <param name="waying"></param>
        /// <returns></returns>
        public static string recursion0(string text, string symbol1, string symbol2, Func<string, string> waying)
        {
            // Taking the last opener finds the innermost block of nested text. For example, in
            // "x(a(b)c)" the "(" at index 3 pairs with the ")" at index 5, waying gets "b", and
            // the next pass handles "(a" + result + "c)". The length arithmetic below treats both
            // symbols as single characters.
            int startIndex = text.LastIndexOf(symbol1);
            if (startIndex == -1)
            {
                // 如果没有开始符号，则返回文本
                return text;
            }

            // The closer is searched only after the last opener. If the last opener has no closer,
            // the text is returned as it stands, including any earlier complete pairs.
            int endIndex = text.IndexOf(symbol2, startIndex);
            if (endIndex == -1)
            {
                // 如果没有结束符号，则返回文本
                return text;
            }

            // 获取开始符号和结束符号之间的子字符串
            string subtext = text.Substring(startIndex + 1, endIndex - startIndex - 1);
            // 递归处理子字符串
            subtext = waying(subtext);
            // 移除开始符号和结束符号
            text = text.Remove(startIndex, endIndex - startIndex + 1)
                .Insert(startIndex, subtext);
            // 递归处理剩余的文本
            return StringUtil.recursion0(text, symbol1, symbol2, waying);
        }
        /// <summary>
        /// Edits the caller's array in place and returns that same array.
        /// </summary>
        public static string[] replace(string[] array, string replace1, string replace2)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = array[i].Replace(replace1, replace2);
            }
            return array;
        }
        /// <summary>
        /// Works like the char overload but takes its spans from the regex `obtain`, so empty and
        /// whitespace spans also reach waying, and both symbols are read as regex patterns.
        /// </summary>
        public static string replace(string text, string symbol1 = "<", string symbol2 = ">", Func<string, string> waying = null)
        {
            var strings = StringUtil.obtain(text, symbol1, symbol2);
            foreach (string item in strings)
            {
                // 处理每个单词
                text = text.Replace(symbol1 + item + symbol2, waying(item));
            }
            return text;
        }
        /// <summary>
        /// 提取文本
        /// </summary>
        /// <param name="text"></param>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static string[] obtain(string text, string symbol = "=")
        {
            // Splits at the first character of the separator string, into at most two pieces.
            // "a=b=c" gives ["a","b=c"], and "a" gives ["a",""], so the result always has two
            // elements.
            List<string> list = text.Split(symbol.ToCharArray(), 2).ToList();
            string key = list[0];
            string value = "";
            if (list.Count > 1)
            {
                value = list[1];
            }

            return new string[] { key, value };
        }
        public static string[] obtain(string text, int point)
        {
            window.show($"{text}#{point}", "提示");
            // An out-of-range point returns the whole text and an empty string instead of
            // throwing.
            if(point < 0 || point >= text.Length)
            {
                return new string[] { text, "" };
            }
            // The character at point goes into neither part: obtain("key:val", 3) gives
            // ["key","val"].
            string res = text.Substring(0 , point);
            text = text.Substring(point + 1);

            return new string[] { res, text };
        }
        public static bool compare(string value)
        {
            // Evaluates value as a DataTable expression wrapped in IIF. compare("1 < 2") returns
            // true; a malformed expression throws from Compute.
            DataTable dt = new DataTable();
            dt.Columns.Add("", typeof(bool));
            string expression = "IIF(" + value + ", true, false)";
            return (bool)dt.Compute(expression, "");
        }
        public static string results(string text, Func<string, string> waying)
        {
            return waying(text);
        }
        /// <summary>
        /// 正则化。文本内含有的正则会被解释，例如："\n"会因正则的识别而造成转义，"\\\n"则不会。
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string regular(string text)
        {
            try
            {
                text = Regex.Unescape(text);
                return text;
            }
            catch(Exception)
            {
            }
            return text;
        }
        /// <summary>
        /// 消除正则化
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string deregular(string text)
        {
            // Backslash-escapes regex metacharacters and white space. The result can be used as a
            // pattern in `FindMatches` or the string `obtain` to match the text literally.
            text = Regex.Escape(text);
            return text;
        }
        public static bool url(string value)
        {
            // 正则表达式：匹配以http://或https://或ftp://开头的URL
            Regex regex = new Regex(@"^(https?|ftp)://[^\s/$.?#].[^\s]*$");
            return regex.IsMatch(value);
        }
        public static async Task<string> url_read(string path)
        {
            // Each call creates and disposes its own HttpClient. A non-success status returns an
            // empty string, but network errors and invalid addresses propagate to the caller.
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(path);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    // 处理获取到的数据
                    return content;
                }
            }
            return "";
        }
        public static async Task<bool> url_check(string result)
        {
            using (HttpClient client = new HttpClient())
            {
                // A HEAD request fetches only the status and headers. Unlike `url_bool`, nothing
                // is caught, so a malformed address throws UriFormatException and network failures
                // propagate.
                HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Head, new Uri(result));
                HttpResponseMessage response = await client.SendAsync(req);   
                return response.IsSuccessStatusCode;
            }
        }
        public static async Task<bool> url_bool(string value)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // A full GET is sent, and any exception, including one for a malformed
                    // address, is turned into false.
                    HttpResponseMessage response = await client.GetAsync(value);
                    return response.IsSuccessStatusCode;
                }
                catch
                {
                    return false;
                }
            }
        }
        public static T back_list<T>(List<T> lb)
        {
            // Pops the last element like a stack; an empty list throws ArgumentOutOfRangeException
            // from the indexer.
            T t = lb[lb.Count - 1];
            lb.RemoveAt(lb.Count - 1);
            return t;
        }
        public static bool IsBlank(string value)
        {
            // True for null, the empty string, or text made only of whitespace.
            return string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value);
        }
        public static bool ifno(params string[] value)
        {
            // Returns true only if every argument is blank, so a call with no arguments returns
            // true; it stops at the first non-blank value.
            foreach (var item in value)
            {
                if(!StringUtil.IsBlank(item))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 文本合并，数组为Null时返回空文本
        /// </summary>
        /// <param name="values"></param>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static string join(string[] values, string symbol)
        {
            return String.Join(symbol, values ?? new string[0]);
        }
        /// <summary>
        /// 文件寻找
        /// </summary>
        /// <param name="path"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string[] fileFind(string path, string text)
        {
            // Directory.GetFiles returns full paths of the top-level files only. The substring
            // test runs on the whole path and is case-sensitive, so a match in the folder part of
            // path keeps every file.
            List<string> list = Directory.GetFiles(path).ToList();
            
            // Walks backward so that RemoveAt does not shift elements that are still to be
            // checked.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if(!list[i].Contains(text))
                {
                    list.RemoveAt(i);
                }
            }

            return list.ToArray();
        }
        /// <summary>
        /// 默认值给定
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string no_default(string text, string value)
        {
            // Only null or "" takes the default; whitespace-only text is kept.
            if (string.IsNullOrEmpty(text))
            {
                text = value;
            }
            return text;
        }
        /// <summary>
        /// 无替换
        /// </summary>
        /// <param name="text"></param>
        /// <param name="oldText"></param>
        /// <param name="newText"></param>
        /// <returns></returns>
        public static string noReplace(string text, string oldText, string newText)
        {
            // Same whole-value rule as `textReplace`: substrings are never replaced.
            if(text == oldText)
            {
                text = newText;
            }

            return text;
        }
        public static string key_toString(Keys key)
        {
            // A combined Keys value prints its flag names separated by ", ", which are turned into
            // "+" and then split. Control, Alt and Shift are then moved to the front in that fixed
            // order. For example, a ToString of "A, Shift, Control" becomes "Control + Shift + A".
            List<string> list = StringUtil.wbh(key.ToString().Replace(", ", "+"), "+").ToList();
            int offset = 0;
            dicts<string, bool> 修饰键是否持有 = new dicts<string, bool>(false);
            List<string> 修饰键列 = new List<string>();
            修饰键列.Add(Keys.Control.ToString());
            修饰键列.Add(Keys.Alt.ToString());
            修饰键列.Add(Keys.Shift.ToString());
            foreach (var item in 修饰键列)
            {
                if (list.Contains(item))
                {
                    list.Remove(item);
                    // offset counts the modifiers already moved, so each one found is placed right
                    // after the earlier ones while the other keys keep their order.
                    list.Insert(offset, item);
                    offset++;
                }
            }
            return String.Join(" + ", list);
        }
        /// <summary>
        /// Joins consecutive lines into one entry when a block opened on one line closes on a later
        /// one. For example, ["a {", "b", "}", "c"] gives ["a {\nb\n}", "c"]. A line whose
        /// delimiters balance on that line stays a separate entry. If the input ends while a block
        /// is still open, the buffered lines are not added.
        /// </summary>
        public static string[] GroupMultilineBlocks(string[] text,string symbol1, string symbol2)
        {
            List<string> list = new List<string>();
            bool isInsideSymbol = false;
            string buffer = "";
            bool isFirstLine = true;
            // Only the first character of each symbol is used, and an empty symbol throws here.
            Char symbol1s = symbol1[0];
            Char symbol2s = symbol2[0];
            foreach (string item in text)
            {
                foreach (Char c in item)
                {
                    if (c == symbol1s)
                    {
                        isInsideSymbol = true;
                    }
                    else if (c == symbol2s)
                    {
                        isInsideSymbol = false;
                    }
                }

                // The state depends on the last delimiter on the line, not on a count of them. So
                // "{ {" followed by a line with "}" still ends the block there.
                if (isInsideSymbol)
                {
                    // 继续缓存
                    if (isFirstLine)
                    {
                        buffer = item;
                        isFirstLine = false;
                    }
                    else
                    {
                        buffer += "\n" + item;
                    }
                }
                else if (!isFirstLine)
                {
                    // 结束缓存并添加到结果中
                    buffer += "\n" + item;
                    // The line that leaves the block is kept as the block's last line, and then
                    // buffering starts over.
                    list.Add(buffer);
                    buffer = "";
                    isFirstLine = true;
                }
                else
                {
                    // Lines outside any block pass through unchanged.
                    list.Add(item);
                }
            }

            return list.ToArray();
        }
        public static string[] GroupMultilineBlocksToArray(string[] text, string symbol1, string symbol2)
        {
            return GroupMultilineBlocks(text, symbol1, symbol2).ToArray();
        }
        /// <summary>
        /// 一段连续以大括号的内容，即把换行符以大括号为准
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string[] GroupMultilineText(string text, string symbol1, string symbol2)
        {
            // Splits only on '\n', so text with "\r\n" line endings keeps a trailing "\r" on each
            // line.
            return GroupMultilineBlocksToArray(text.Split('\n'), symbol1, symbol2);
        }
        public static string wbz(string[] array)
        {
            // Returns the element at the index `rand.sj` gives for the range 0 to Length-1.
            return array[rand.sj(0, array.Length - 1)];
        }
        public static string[] NormalizeBlocks(string[] text)
        {
            // Brace blocks are grouped first; the second pass can then join a 【】 block that spans
            // several of those entries.
            text = GroupMultilineBlocksToArray(text, "{", "}");
            text = GroupMultilineBlocksToArray(text, "【", "】");
            return text;
        }
        public static List<string> nrh(string text)
        {
            // Splitting on "\n" skips the % escaping in `wbh`, so every newline separates lines
            // before they are grouped.
            return NormalizeBlocks(wbh(text, "\n")).ToList();
        }
        public static bool fileExists(string path)
        {
            // %NAME% references are replaced by environment values, and unknown names are left as
            // they are. File.Exists is false for a directory and for an invalid path.
            path = System.Environment.ExpandEnvironmentVariables(path);
            return File.Exists(path);
        }
        public static bool filesExists(string path)
        {
            path = System.Environment.ExpandEnvironmentVariables(path);
            // Same expansion as `fileExists`, but checks for a directory.
            return Directory.Exists(path);
        }
        public static string path(string pathed)
        {
            return System.Environment.ExpandEnvironmentVariables(pathed);
        }
        public static string choose(bool value, string text_false, string text_true)
        {
            // The false text comes before the true text in the arguments: choose(true, "no",
            // "yes") returns "yes".
            string result = "";
            if(value)
            {
                result = text_true;
            }
            else
            {
                result = text_false;
            }
            return result;
        }
        /// <summary>
        /// Replaces each top-level block with the awaited result of waying, after first handling
        /// any blocks nested inside it, so the innermost content is processed first. The result
        /// pairs the text (o1) with a flag (o2) that is false when processing was stopped early. An
        /// opener without a closer is left in place, and a closer with no open block is ignored.
        /// </summary>
        public static async Task<t_obj<string, bool>> brace(string text, Func<string, Task<string>> waying, string symbol1 = "{", string symbol2 = "}", string symbol0 = "@")
        {
            Char s1 = symbol1[0];
            Char s2 = symbol2[0];
            bool open = false;
            int depth = 0;
            int openIndex = -1;
            int closeIndex = -1;
            StringBuilder txt = new StringBuilder(text);

            for (int i = 0; i < txt.Length; i++)
            {
                if (txt[i] == s1) // 当字符为'{'时
                {
                    // An opener directly after the escape character is not counted, and the i == 0
                    // test avoids reading before the start. For example, "@{x}" is left as it is,
                    // because its "}" then finds no open block.
                    if (i == 0 || txt[i - 1] != symbol0[0]) // 并且转义
                    {
                        
                        if (!open)
                            openIndex = i;

                        open = true;
                        depth++;
                    }
                }
                else if (txt[i] == s2) // 当字符为'}'时
                {
                    // A closer directly followed by the escape character is not counted; the first
                    // test avoids reading past the end.
                    if (i == txt.Length - 1 || txt[i + 1] != symbol0[0]) // 并且转义
                    {
                        if (open)
                        {
                            depth--;
                            if (depth == 0)
                            {
                                open = false;
                                closeIndex = i;
                                string content = txt.ToString(openIndex + 1, closeIndex - openIndex - 1);
                                // Nested content is scanned with the default {, } and @ symbols,
                                // whatever this call was given.
                                var inner = await brace(content, waying);
                                content = inner.o1;
                                // waying sees the content only after its nested blocks have been
                                // replaced, so an outer block receives the results of the inner
                                // ones.
                                content = await waying(content);
                                txt = txt.Remove(openIndex, closeIndex - openIndex + 1);
                                txt.Insert(openIndex, content);
                                // A result of "return", or a stop reported from a nested block,
                                // ends the scan at once. Text after this block is returned
                                // unprocessed, with the flag set to false.
                                if (content == "return" || inner.o2 == false)
                                {
                                    return new t_obj<string, bool>(txt.ToString(), false);
                                }
                                // Continues scanning right after the inserted text, which is not
                                // scanned again. For "a{b}c" with waying giving "XY", the text
                                // becomes "aXYc" and i = 1 + 2 - 1 = 2, so the next character
                                // checked is 'c'.
                                i = openIndex + content.Length - 1;
                            }
                        }
                    }
                }
            }
            // True means every block was replaced without a stop.
            return new t_obj<string, bool>(txt.ToString(), true);
        }
        public static List<int> FindIndexes(string text, Char value)
        {
            // Collects every position of the character in ascending order; the list is empty if
            // the character never appears.
            List<int> list = new List<int>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == value)
                {
                    list.Add(i);
                }
            }
            return list;
        }
        /// <summary>
        /// A synchronous counterpart of `brace` with no escape character and no stop signal; nested
        /// content keeps the caller's symbols. Both symbols are compared by their first character
        /// only.
        /// </summary>
        public static string braced(string text, Func<string, string> waying, string symbol1 = "{", string symbol2 = "}")
        {
            Char s1 = symbol1[0];
            Char s2 = symbol2[0];
            bool open = false;
            int depth = 0;
            int openIndex = -1;
            int closeIndex = -1;
            StringBuilder txt = new StringBuilder(text);

            for (int i = 0; i < txt.Length; i++)
            {
                if (txt[i] == s1) // 当字符为'{'时
                {
                    if (!open)
                        openIndex = i;

                    open = true;
                    depth++;
                }
                else if (txt[i] == s2) // 当字符为'}'时
                {
                    if (open)
                    {
                        depth--;
                        if (depth == 0)
                        {
                            open = false;
                            closeIndex = i;
                            string content = txt.ToString(openIndex + 1, closeIndex - openIndex - 1);
                            // The inner content is processed before waying sees it, so blocks are
                            // handled innermost first.
                            content = StringUtil.braced(content, waying, symbol1, symbol2);
                            content = waying(content);
                            txt = txt.Remove(openIndex, closeIndex - openIndex + 1);
                            txt.Insert(openIndex, content);
                            // Moves the index to the last inserted character, so the replacement
                            // is not scanned again.
                            i = openIndex + content.Length - 1;
                        }
                    }
                }
            }
            return txt.ToString();
        }
    }

    /// <summary>
    /// Static helpers over the local clock; each call reads DateTime.Now again instead of sharing
    /// one moment.
    /// </summary>
    public class now
    {
        public static DateTime today()
        {
            return DateTime.Now;
        }
        public static string FormattedDate()
        {
            // Fields appear without zero padding, so minute 5 shows as "5分".
            return string.Format("{0}年{1}月{2}日{3}点{4}分{5}秒", today().Year, today().Month, today().Day, today().Hour, today().Minute, today().Second);
        }
        public static int years()
        {
            return DateTime.Now.Year;
        }
        public static int month()
        {
            return today().Month;
        }
        public static int Day()
        {
            return today().Day;
        }
        public static int hours()
        {
            return today().Hour;
        }
        public static int minute()
        {
            return today().Minute;
        }
        public static int second()
        {
            return today().Second;
        }
        /// <summary>
        /// 当前毫秒
        /// </summary>
        /// <returns></returns>
        public static int Milliseconds()
        {
            // Returns 0–999; `UniqueToken` and `SwapTokens` put this value into their
            // placeholders.
            return today().Millisecond;
        }
        /// <summary>
        /// 获取时间差
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        public static TimeSpan Between(DateTime time1, DateTime time2)
        {
            // The span is negative when time2 is earlier than time1.
            return time2 - time1;
        }
        /// <summary>
        /// 年月日
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public static DateTime ymd(int year, int month, int day)
        {
            try
            {
                // A valid date is returned directly; the catch below handles out-of-range months
                // and days.
                return new DateTime(year, month, day);
            }
            catch (ArgumentOutOfRangeException)
            {
                // 日期不合法，超出当前年月的范围  

                // 年份进位  
                if (month > 12)
                {
                    // A month above 12 carries whole years: month 14 becomes month 2 of the next
                    // year, and month 24 gives 24 / 12 = 2 and 24 % 12 = 0, which becomes month 12
                    // of the next year. A month below 1 is not adjusted, so the constructor below
                    // throws again.
                    year += month / 12;
                    month %= 12;
                    if (month == 0)
                    {
                        month = 12;
                        year--;
                    }
                }

                // The day is added to the first of the month, so an overflow carries forward. Day
                // 32 of month 1 is the first of the month plus 31 days, which is February 1, and
                // day 0 is the last day of the month before.
                DateTime firstDayOfMonth = new DateTime(year, month, 1);
                // 向前或向后递增天数  
                return firstDayOfMonth.AddDays(day - 1);
            }
        }
        /// <summary>
        /// 字农历
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int lunar(string value)
        {
            // 创建农历日历对象
            ChineseLunisolarCalendar chineseLunisolar = new ChineseLunisolarCalendar();

            // 获取当前日期
            DateTime date = now.today();
            // Keys ending in 1 read the Chinese lunisolar calendar, the others read the Gregorian
            // clock, and an unknown key returns 0.
            int num = 0;
            switch (value)
            {
                case "year":
                case "y":
                    num = date.Year;
                    break;
                case "y1":
                case "year1":
                    num = chineseLunisolar.GetYear(date);
                    break;
                case "month":
                case "mon":
                    num = now.month();
                    break;
                case "mon1":
                case "month1":
                    chineseLunisolar.IsLeapMonth(chineseLunisolar.GetYear(date), chineseLunisolar.GetMonth(date));
                    num = chineseLunisolar.GetMonth(date);
                    // GetMonth counts a leap month as a month of its own, so from the leap month on
                    // (GetLeapMonth is 0 in a year without one) the month number is one less.
                    int leap = chineseLunisolar.GetLeapMonth(chineseLunisolar.GetYear(date));
                    if(leap > 0 && num >= leap)
                        num--;
                    break;
                case "week":
                case "w":
                    // Returns 0 for Sunday through 6 for Saturday.
                    num = (int)date.DayOfWeek;
                    break;
                case "day":
                case "d":
                    num = now.Day();
                    break;
                case "day1":
                case "d1":
                    // Day within the current lunisolar month, from 1 to 30.
                    num = chineseLunisolar.GetDayOfMonth(date);
                    break;
                case "hour":
                case "h":
                    num = now.hours();
                    break;
                case "minute":
                case "m":
                    num = now.minute();
                    break;
                case "second":
                case "s":
                    num = now.second();
                    break;
                case "ms":
                    num = now.Milliseconds();
                    break;
            }

            return num;
        }
    }
    /// <summary>
    /// Members 1 to 9 form a 3 by 3 grid laid out like a numeric keypad, with 中 at 5, the bottom
    /// row at 1–3 and the top row at 7–9. Members 10 to 13 are separate values outside that grid.
    /// </summary>
    public enum fx
    {
        左下 = 1,
        下 = 2,
        右下 = 3,
        左 = 4,
        中 = 5,
        右 = 6,
        左上 = 7,
        上 = 8,
        右上 = 9,
        down = 10,
        Up = 11,
        lift = 12,
        right = 13
    }
}

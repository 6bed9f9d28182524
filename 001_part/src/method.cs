/*
 * A custom script procedure. call stores the raw argument texts, then use evaluates them with the
 * caller's variables, numbers them into temp and runs the inherited waying script through
 * GameScripts.action.
 */
using EditorTools;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 自定义脚本过程（Game.pm）：way 指令先 call 传参，再 use 执行 waying。
    /// 参数在脚本中读作 &lt;temp.1&gt;、&lt;temp.2&gt;……
    /// </summary>
    [Serializable]
    public class method : every<method>
    {
        /// <summary>
        /// This field is not serialized, so after loading it is null until call runs again; call
        /// must come before use.
        /// </summary>
        [NonSerialized]
        private string[] args;

        public void call(string[] args)
        {
            this.args = args;
        }

        /// <summary>
        /// 参数先在调用方的变量环境中求值，再写入同一个 temp
        /// </summary>
        public async Task use(dicts<string, string> temp, roles me, roles you, skill sk, armed ar)
        {
            // ToArray evaluates every argument before temp is written, so arguments read the
            // caller's values, not ones this call writes.
            string[] values = args.Select(a => GameScripts.replace(a, temp, me, you, sk, ar)).ToArray();
            for (int i = 0; i < values.Length; i++)
            {
                // Keys count from one. For example, two arguments fill temp["1"] and temp["2"],
                // and any existing higher-numbered entries stay as they were.
                temp[(i + 1).ToString()] = values[i];
            }
            await GameScripts.action(waying, "\t", temp, me, you, sk, ar);
        }
    }
}

/*
 * Evaluates boolean expressions in two ways. Compare hands the text to NCalc. compare wraps the
 * text as C# source, compiles it in memory with one shared CSharpCodeProvider and runs it by
 * reflection. Compiled results are cached in a static dictionary under the exact expression
 * string.
 */
using System;
using System.Collections.Generic;
using Microsoft.CSharp;
namespace EditorTools
{
    public class codeFunc
    {
        /// <summary>
        /// 编译表达式并缓存
        /// </summary>
        private static System.CodeDom.Compiler.CompilerResults Compile(string expression)
        {
            // The key is the raw string, so "1>0" and "1 > 0" each compile and cache separately.
            if (compiledExpressions.ContainsKey(expression))
            {
                return compiledExpressions[expression];
            }

            //把表达式包装成代码
            string code = @"
                using System;
                public class Evaluator
                {
                    public bool Evaluate()
                    {
                        return " + expression + @";
                    }
                }";
            //编译器参数设置为内存中生成
            parameters = new System.CodeDom.Compiler.CompilerParameters
            {
                GenerateInMemory = true
            };
            //编译器开始编译获取信息
            System.CodeDom.Compiler.CompilerResults results = provider.CompileAssemblyFromSource(parameters, code);

            //遇到错误抛出异常
            if (results.Errors.HasErrors)
            {
                // The throw comes before caching, so a bad expression is recompiled and throws
                // again on every call.
                throw new Exception("Compilation failed");
            }
            compiledExpressions[expression] = results;
            return results;
        }
        /// <summary>
        /// 用NCalc计算表达式
        /// </summary>
        public static bool Compare(string text)
        {
            NCalc.Expression expression = new NCalc.Expression(text);
            // The cast throws if NCalc returns anything other than a boolean.
            return (bool)expression.Evaluate();
        }
        /// <summary>
        /// 编译并计算表达式
        /// </summary>
        public static bool compare(string expression)
        {
            return EvaluateExpression(Compile(expression));
        }
        /// <summary>
        /// 计算已编译的式子并返回结果
        /// </summary>
        private static bool EvaluateExpression(System.CodeDom.Compiler.CompilerResults results)
        {
            // Finds the wrapper class by the name used in the generated source, then calls
            // Evaluate on a new instance each time.
            Type evaluatorType = results.CompiledAssembly.GetType("Evaluator");
            object evaluatorInstance = Activator.CreateInstance(evaluatorType);
            return (bool)evaluatorType.GetMethod("Evaluate").Invoke(evaluatorInstance, null);
        }
        /// <summary>
        /// 销毁编译器
        /// </summary>
        public static void dispose()
        {
            provider.Dispose();
        }
        private static readonly CSharpCodeProvider provider = new CSharpCodeProvider();
        //设置编译函数
        private static System.CodeDom.Compiler.CompilerParameters parameters = new System.CodeDom.Compiler.CompilerParameters
        {
            GenerateInMemory = true
        };
        private static Dictionary<string, System.CodeDom.Compiler.CompilerResults> compiledExpressions = new Dictionary<string, System.CodeDom.Compiler.CompilerResults>();
    }

}

/*
 * Runs rule scripts in a Jint JavaScript engine and hands back the script's final value as a .NET
 * object. The constructor wraps the supplied rule evaluator in a JSRuleEvaluator and registers it
 * as the script global "context". Before each run, ExecuteAndGetResult moves code that sits ahead
 * of the first "function" text to the end of the script. It then returns the completion value.
 * Reflection-wrapped exceptions are unwrapped so callers see the original error.
 */
using Jint;
using JalleTro.Engine.Evaluator;
using JalleTro.Engine.Interface;
using System;
using System.Reflection;

namespace JalleTro.Engine.JS
{
    public class JSExecutor : IJavaScriptExecutor
    {
        public JSRuleEvaluator Context { get; }

        public JSExecutor(IRuleEvaluator contextEvaluator)
        {
            Context = new JSRuleEvaluator(contextEvaluator);

            Engine = new Jint.Engine();
            // Scripts reach every evaluator helper through this name, as in context.eq(a, b).
            Engine.SetValue("context", Context);
        }

        /// <summary>
        /// Per instance, so each JSExecutor keeps its own engine bound to its own context.
        /// </summary>
        private Jint.Engine Engine;

        public object ExecuteAndGetResult(string script)
        {
            try
            {
                // Reordering happens before Execute, so the engine only ever sees the processed
                // text.
                var processed = GetScriptWithReorganizedFunctionPosition(script);
                Engine.Execute(processed);
                // This is the value of the last statement evaluated, which after reordering is the
                // code that originally preceded the first function.
                var result = Engine.GetCompletionValue();

                return result.ToObject();
            }
            catch (TargetInvocationException ex)
            {
                // Host methods called through reflection wrap their failures, so the inner
                // exception is rethrown to surface the evaluator's own error type.
                throw (ex.InnerException);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        private string GetScriptWithReorganizedFunctionPosition(string script)
        {
            var processed = script;

            // A match at index 0 or no match (-1) leaves the script untouched, including its
            // comments.
            if (GetIndexOfFunction(script) > 0)
            {
                var stripped = StripMultilineCommentsFromScript(script);

                var idx = GetIndexOfFunction(stripped);

                if (idx > 0)
                    processed = $"{stripped.Substring(idx)} {stripped.Substring(0, idx)}";
            }

            return processed;
        }

        private int GetIndexOfFunction(string script)
        {
            // A plain substring search, so "function" inside a name, string or single-line comment
            // also counts.
            return script.IndexOf("function", StringComparison.CurrentCulture);
        }

        private string StripMultilineCommentsFromScript(string script)
        {
            var tokens = script.Split(new[] { @"/*", @"*/" }, StringSplitOptions.None);
            var result = "";
            for (int i = 0; i < tokens.Length; i++)
            {
                if (i % 2 == 0)
                {
                    result += tokens[i];
                }
            }

            return result;
        }

    }
}

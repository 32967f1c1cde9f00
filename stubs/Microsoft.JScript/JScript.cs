// Заглушка (stand-in) движка JScript (Microsoft.JScript.dll): в Mono его нет.
// Только то, что вызывает CommonLib: Eval.JScriptEvaluate и Vsa.VsaEngine.CreateEngine.
// Скрипт выполняет пакет Jint; результат — значение последнего выражения
// (числа как double, строки и логические как есть), ошибка скрипта бросает исключение.
namespace Microsoft.JScript
{
    public class Eval
    {
        public static object JScriptEvaluate(object source, Vsa.VsaEngine engine)
        {
            return engine.Engine.Evaluate(source.ToString()).ToObject();
        }
    }
}

namespace Microsoft.JScript.Vsa
{
    public class VsaEngine
    {
        internal readonly Jint.Engine Engine = new Jint.Engine();

        public static VsaEngine CreateEngine()
        {
            return new VsaEngine();
        }
    }
}

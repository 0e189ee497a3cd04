// Stand-in for the paid Z.Expressions library, which can't be had here: only Eval.Execute<T>(string),
// the one member that POSales/Calculator.xaml.cs calls. The expression is handed on to the served
// DynamicExpresso.Core interpreter, which evaluates C# such as "12/5f".
using DynamicExpresso;

namespace Z.Expressions
{
    public static class Eval
    {
        public static T Execute<T>(string code)
        {
            return new Interpreter().Eval<T>(code);
        }
    }
}

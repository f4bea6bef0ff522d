// Stand-in for the Yarn Spinner runtime (Yarn): the functions scripts can call.
using System;
using System.Collections.Generic;

namespace Yarn
{
    public delegate void Function(params Value[] parameters);

    public delegate object ReturningFunction(params Value[] parameters);

    /// <summary>A registered function and its parameter count (-1 takes any number).</summary>
    public class FunctionInfo
    {
        public string name;
        public int paramCount;
        private readonly Delegate function;

        internal FunctionInfo(string name, int paramCount, Delegate function)
        {
            this.name = name;
            this.paramCount = paramCount;
            this.function = function;
        }

        /// <summary>Calls the function; a void or null result gives Null, any other result is wrapped.</summary>
        public Value Invoke(params Value[] parameters)
        {
            if (paramCount >= 0 && parameters.Length != paramCount)
            {
                throw new InvalidOperationException($"{name} takes {paramCount} parameters, not {parameters.Length}");
            }
            if (function is Function action)
            {
                action(parameters);
                return new Value();
            }
            var result = ((ReturningFunction)function)(parameters);
            return result as Value ?? new Value(result);
        }
    }

    /// <summary>Functions by name.</summary>
    public class Library
    {
        private readonly Dictionary<string, FunctionInfo> functions = new Dictionary<string, FunctionInfo>();

        public void RegisterFunction(string name, int paramCount, Function implementation) =>
            functions[name] = new FunctionInfo(name, paramCount, implementation);

        public void RegisterFunction(string name, int paramCount, ReturningFunction implementation) =>
            functions[name] = new FunctionInfo(name, paramCount, implementation);

        public bool FunctionExists(string name) => functions.ContainsKey(name);

        /// <summary>The function, or null when none has that name.</summary>
        public FunctionInfo GetFunction(string name) => functions.TryGetValue(name, out var f) ? f : null;

        /// <summary>Adds every function of other, replacing same-named ones.</summary>
        public void ImportLibrary(Library other)
        {
            foreach (var pair in other.functions)
            {
                functions[pair.Key] = pair.Value;
            }
        }
    }
}

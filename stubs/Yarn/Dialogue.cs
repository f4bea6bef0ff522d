// Stand-in for the Yarn Spinner runtime (Yarn): the dialogue runner and its results.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yarn
{
    public delegate void OptionChooser(int selectedOptionIndex);

    /// <summary>Loads script nodes, runs one as a lazy sequence of results, and runs script text on the side.</summary>
    public class Dialogue
    {
        public class Line
        {
            public string text;
        }

        public class Command
        {
            public string text;
        }

        public class Options
        {
            /// <summary>Option texts; an option whose condition failed is null, so indexes stay those of the script.</summary>
            public IList<string> options;
        }

        public abstract class RunnerResult
        {
        }

        public class LineResult : RunnerResult
        {
            public Line line;
        }

        public class CommandResult : RunnerResult
        {
            public Command command;
        }

        /// <summary>Call SetResult with the picked index before asking for the next result.</summary>
        public class OptionSetResult : RunnerResult
        {
            public Options options;
            public OptionChooser SetResult;
        }

        /// <summary>The node ended; nextNode is the jump target or null.</summary>
        public class NodeCompleteResult : RunnerResult
        {
            public string nextNode;
        }

        public Action<string> LogDebugMessage;
        public Action<string> LogErrorMessage;
        public Library library = new Library();
        /// <summary>While false, set statements write nothing.</summary>
        public bool storeVariables = true;
        /// <summary>How often each node was entered by Run; backs visited() and visitCount().</summary>
        public Dictionary<string, int> visitedNodeCount { get; set; } = new Dictionary<string, int>();
        /// <summary>The node of the running dialogue; null when idle.</summary>
        public string currentNode { get; private set; }
        public IEnumerable<string> allNodes => nodes.Keys;

        internal IVariableStorage Storage { get; }
        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        private Runner running;

        public Dialogue(IVariableStorage storage)
        {
            Storage = storage;
            library.RegisterFunction("visited", 1, p => new Value(Visits(p[0].AsString) > 0));
            library.RegisterFunction("visitCount", 1, p => new Value(Visits(p[0].AsString)));
        }

        private int Visits(string node) => visitedNodeCount.TryGetValue(node, out var count) ? count : 0;

        /// <summary>Adds the nodes of a script file, replacing same-named ones.</summary>
        public void LoadString(string text, string fileName = "<input>")
        {
            foreach (var node in Compiler.ParseFile(this, text, fileName))
            {
                nodes[node.Name] = node;
            }
        }

        public bool NodeExists(string nodeName) => nodeName != null && nodes.ContainsKey(nodeName);

        public void UnloadAll() => nodes.Clear();

        /// <summary>Ends the running dialogue; its sequence yields nothing more.</summary>
        public void Stop()
        {
            running?.Stop();
            running = null;
            currentNode = null;
        }

        private Node Find(string nodeName) =>
            nodes.TryGetValue(nodeName, out var node) ? node : throw new InvalidOperationException("No node named " + nodeName);

        /// <summary>Runs a node: each MoveNext gives the next line, command, option set or the node end.</summary>
        public IEnumerable<RunnerResult> Run(string nodeName)
        {
            running = new Runner(this, Find(nodeName), false, null);
            currentNode = nodeName;
            visitedNodeCount[nodeName] = Visits(nodeName) + 1;
            return running.Results();
        }

        internal void Finished(Runner runner)
        {
            if (runner == running)
            {
                currentNode = null;
            }
        }

        /// <summary>JSON snapshot of the running dialogue, null when none runs.</summary>
        public string Save() => running?.Save();

        /// <summary>Resumes a Save() snapshot; the result current at saving comes first.</summary>
        public IEnumerable<RunnerResult> Load(string json)
        {
            running = Runner.Load(this, json, Find);
            currentNode = running.NodeName;
            return running.Results();
        }

        /// <summary>Evaluates one expression; throws InvalidOperationException when the text is none.</summary>
        public Value ExecuteStatement(string statement, bool showTokens, bool showParseTree) =>
            Compiler.Expression(this, statement)();

        /// <summary>Runs one body line, or evaluates it when it is a bare expression such as a function call.</summary>
        public Value ExecuteLine(string line, bool showTokens, bool showParseTree, Action<CommandResult> onCommand)
        {
            Func<Value> expression = null;
            if (!line.Trim().StartsWith("<<"))
            {
                try
                {
                    expression = Compiler.Expression(this, line);
                }
                catch (InvalidOperationException)
                {
                }
            }
            return expression != null ? expression() : ExecuteRaw(line, showTokens, showParseTree, onCommand);
        }

        /// <summary>Compiles and runs body text; returns the value of its last function call statement.</summary>
        public Value ExecuteRaw(string text, bool showTokens, bool showParseTree, Action<CommandResult> onCommand) =>
            new Runner(this, Compiler.ParseBody(this, "<raw>", text.Split('\n')), true, onCommand).Execute();

        /// <summary>Runs a loaded node to its end without touching the running dialogue.</summary>
        public Value ExecuteExistingNode(string nodeName, bool showTokens, bool showParseTree, Action<CommandResult> onCommand) =>
            new Runner(this, Find(nodeName), true, onCommand).Execute();

        /// <summary>Runs a loaded node by name, else the text as node source (with headers and "---") or as a body.</summary>
        public Value ExecuteNode(string node, bool showTokens, bool showParseTree, Action<CommandResult> onCommand)
        {
            if (NodeExists(node.Trim()))
            {
                return ExecuteExistingNode(node.Trim(), showTokens, showParseTree, onCommand);
            }
            var parsed = node.Contains("---") ? Compiler.ParseFile(this, node, "<node>").FirstOrDefault() : null;
            return parsed != null ? new Runner(this, parsed, true, onCommand).Execute() : ExecuteRaw(node, showTokens, showParseTree, onCommand);
        }
    }
}

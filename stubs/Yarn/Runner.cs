// Stand-in for the Yarn Spinner runtime (Yarn): runs a parsed node one result at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Yarn
{
    /// <summary>
    /// Walks a node with an explicit stack of [block, next statement] frames, so its position can be
    /// saved and restored. In execute mode lines are skipped, commands go to a callback, option
    /// groups are skipped and the node end yields nothing.
    /// </summary>
    internal class Runner
    {
        private static readonly Regex Call = new Regex(@"^([A-Za-z_]\w*)\s*\(.*\)$");

        private readonly Dialogue dialogue;
        private readonly Node node;
        private readonly bool execute;
        private readonly Action<Dialogue.CommandResult> onCommand;
        private List<int[]> stack = new List<int[]> { new[] { 0, 0 } };
        private string next;
        private bool done;
        // True while the current result came from the statement before the top frame's position.
        private bool fromStatement;
        private Stmt pendingOptions;
        private List<string> optionTexts;
        private Dialogue.OptionSetResult optionResult;
        private int chosen = -1;
        private Value last = new Value();

        public Runner(Dialogue dialogue, Node node, bool execute, Action<Dialogue.CommandResult> onCommand)
        {
            this.dialogue = dialogue;
            this.node = node;
            this.execute = execute;
            this.onCommand = onCommand;
        }

        public IEnumerable<Dialogue.RunnerResult> Results()
        {
            for (var result = Step(); result != null; result = Step())
            {
                yield return result;
            }
        }

        /// <summary>Runs to the end in execute mode; returns the last function call statement's value.</summary>
        public Value Execute()
        {
            while (Step() != null)
            {
            }
            return last;
        }

        public void Stop()
        {
            stack.Clear();
            pendingOptions = null;
            done = true;
        }

        private Dialogue.RunnerResult Step()
        {
            fromStatement = false;
            if (pendingOptions != null)
            {
                if (chosen < 0)
                {
                    // No option was picked: offer the same set again.
                    fromStatement = true;
                    return optionResult;
                }
                stack.Add(new[] { pendingOptions.Blocks[chosen], 0 });
                pendingOptions = null;
                optionTexts = null;
            }
            while (stack.Count > 0)
            {
                var frame = stack[stack.Count - 1];
                var block = node.Blocks[frame[0]];
                if (frame[1] >= block.Count)
                {
                    stack.RemoveAt(stack.Count - 1);
                    continue;
                }
                var stmt = block[frame[1]++];
                switch (stmt.Kind)
                {
                    case 'L' when !execute:
                        fromStatement = true;
                        return new Dialogue.LineResult { line = new Dialogue.Line { text = stmt.Text } };
                    case 'C':
                        var call = Call.Match(stmt.Text);
                        if (call.Success && dialogue.library.FunctionExists(call.Groups[1].Value))
                        {
                            last = Compiler.Expression(dialogue, stmt.Text)();
                            break;
                        }
                        var command = new Dialogue.CommandResult { command = new Dialogue.Command { text = stmt.Text } };
                        if (!execute)
                        {
                            fromStatement = true;
                            return command;
                        }
                        onCommand?.Invoke(command);
                        break;
                    case 'S':
                        var value = stmt.Expr();
                        if (dialogue.storeVariables)
                        {
                            dialogue.Storage.SetValue(stmt.Text, value);
                        }
                        break;
                    case 'I':
                        var branch = stmt.Conds.FindIndex(c => c == null || c().AsBool);
                        if (branch >= 0)
                        {
                            stack.Add(new[] { stmt.Blocks[branch], 0 });
                        }
                        break;
                    case 'O':
                        // Options whose condition fails stay in the list as null, keeping the indexes.
                        var texts = optionTexts ?? stmt.Conds.Select((c, i) => c == null || c().AsBool ? stmt.Texts[i] : null).ToList();
                        optionTexts = null;
                        if (texts.All(t => t == null))
                        {
                            break;
                        }
                        if (execute)
                        {
                            dialogue.LogDebugMessage?.Invoke("Options skipped outside the running dialogue: " + string.Join(", ", texts));
                            break;
                        }
                        pendingOptions = stmt;
                        optionTexts = texts;
                        chosen = -1;
                        optionResult = new Dialogue.OptionSetResult { options = new Dialogue.Options { options = texts }, SetResult = i => chosen = i };
                        fromStatement = true;
                        return optionResult;
                    case 'J':
                        next = stmt.Text;
                        stack.Clear();
                        break;
                    case 'E':
                        stack.Clear();
                        break;
                }
            }
            if (done)
            {
                return null;
            }
            done = true;
            dialogue.Finished(this);
            return execute ? null : new Dialogue.NodeCompleteResult { nextNode = next };
        }

        private class Snapshot
        {
            public string node;
            public List<int[]> stack;
            public List<string> options;
            public string next;
        }

        /// <summary>JSON of the position, pointing at the statement that gave the current result.</summary>
        public string Save()
        {
            var snapshot = new Snapshot
            {
                node = node.Name,
                stack = stack.Select(f => (int[])f.Clone()).ToList(),
                options = pendingOptions != null ? optionTexts : null,
                next = next
            };
            if (fromStatement)
            {
                snapshot.stack[snapshot.stack.Count - 1][1]--;
            }
            return JsonConvert.SerializeObject(snapshot);
        }

        /// <summary>A runner resuming a Save() snapshot; its first result is the one current at saving.</summary>
        public static Runner Load(Dialogue dialogue, string json, Func<string, Node> find)
        {
            var snapshot = JsonConvert.DeserializeObject<Snapshot>(json);
            return new Runner(dialogue, find(snapshot.node), false, null)
            {
                stack = snapshot.stack,
                optionTexts = snapshot.options,
                next = snapshot.next
            };
        }

        public string NodeName => node.Name;
    }
}

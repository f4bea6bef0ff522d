// Stand-in for the Yarn Spinner runtime (Yarn): parses script text into node statement trees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Yarn
{
    /// <summary>A parsed node: its statement blocks, the body being block 0.</summary>
    internal class Node
    {
        public string Name;
        /// <summary>
        /// Yarn Spinner's nodes hold compiled instructions, but this stub keeps lists of statements
        /// instead, and if and option branches point to other lists in Blocks by index.
        /// </summary>
        public readonly List<List<Stmt>> Blocks = new List<List<Stmt>>();
    }

    /// <summary>
    /// One statement. Kind: 'L' line, 'C' command, 'S' set, 'I' if, 'O' option group, 'J' jump,
    /// 'E' stop. If and option statements hold one condition (null = always) and block per branch.
    /// </summary>
    internal class Stmt
    {
        public char Kind;
        public string Text;
        public Func<Value> Expr;
        public readonly List<string> Texts = new List<string>();
        public readonly List<Func<Value>> Conds = new List<Func<Value>>();
        public readonly List<int> Blocks = new List<int>();
    }

    /// <summary>Line-based parser for node bodies plus a recursive-descent expression compiler.</summary>
    internal static class Compiler
    {
        // A # inside an unclosed <<...>> is part of the command, not a line hashtag.
        private static readonly Regex HashTags = new Regex(@"(?<!<<(?:(?!>>).)*)(?:^|\s)#[^\s#]+(?:\s+#[^\s#]+)*\s*$");
        private static readonly Regex OptionCondition = new Regex(@"<<\s*if\s+(.*)>>$");
        private static readonly Regex SetStatement = new Regex(@"^set\s+(\$[\w.]+)\s*(?:=|\bto\b)\s*(.+)$");
        private static readonly Regex Token = new Regex(
            @"\G\s*(?:(\d+(?:\.\d+)?)|(""(?:[^""\\]|\\.)*"")|(\$[\w.]+)|([A-Za-z_]\w*)|(==|!=|<=|>=|&&|\|\||[-+*/%<>!(),]))");
        private static readonly Dictionary<string, string> WordOperators = new Dictionary<string, string>
        {
            ["and"] = "&&", ["or"] = "||", ["not"] = "!", ["is"] = "==", ["eq"] = "==", ["neq"] = "!=",
            ["lt"] = "<", ["lte"] = "<=", ["gt"] = ">", ["gte"] = ">="
        };
        private static readonly string[][] Levels =
        {
            new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", "<=", ">", ">=" },
            new[] { "+", "-" }, new[] { "*", "/", "%" }
        };
        private static readonly string[] BlockEnds = { "elseif", "else", "endif" };

        /// <summary>Parses a file of nodes (headers with "title:", "---", body, "==="); bad nodes are logged and left out.</summary>
        public static List<Node> ParseFile(Dialogue dialogue, string text, string fileName)
        {
            var nodes = new List<Node>();
            string title = null;
            List<string> body = null;
            foreach (var line in text.Replace("\r\n", "\n").Split('\n').Append("==="))
            {
                var trimmed = line.Trim();
                if (body == null)
                {
                    if (trimmed.StartsWith("title:"))
                    {
                        title = trimmed.Substring(6).Trim();
                    }
                    else if (trimmed == "---")
                    {
                        body = new List<string>();
                    }
                }
                else if (trimmed == "===")
                {
                    try
                    {
                        nodes.Add(ParseBody(dialogue, title, body));
                    }
                    catch (InvalidOperationException e)
                    {
                        dialogue.LogErrorMessage?.Invoke($"{fileName}, node {title}: {e.Message}");
                    }
                    title = null;
                    body = null;
                }
                else
                {
                    body.Add(line);
                }
            }
            return nodes;
        }

        /// <summary>Parses body lines into a node; throws InvalidOperationException on bad syntax.</summary>
        public static Node ParseBody(Dialogue dialogue, string name, IEnumerable<string> body)
        {
            var lines = new List<(int Indent, string Text)>();
            foreach (var raw in body)
            {
                var text = HashTags.Replace(raw, "").Trim();
                var indent = raw.TakeWhile(char.IsWhiteSpace).Sum(c => c == '\t' ? 4 : 1);
                if (text.StartsWith("//"))
                {
                    continue;
                }
                // Several <<...>> on one line become separate statements.
                for (int end; text.StartsWith("<<") && (end = text.IndexOf(">>", StringComparison.Ordinal)) > 0; text = text.Substring(end + 2).Trim())
                {
                    lines.Add((indent, text.Substring(0, end + 2)));
                }
                if (text != "")
                {
                    lines.Add((indent, text));
                }
            }
            var parser = new BodyParser { Dialogue = dialogue, Node = new Node { Name = name }, Lines = lines };
            parser.Block(-1);
            if (parser.Index < lines.Count)
            {
                throw new InvalidOperationException("Unexpected " + lines[parser.Index].Text);
            }
            return parser.Node;
        }

        private class BodyParser
        {
            public Dialogue Dialogue;
            public Node Node;
            public List<(int Indent, string Text)> Lines;
            public int Index;

            // The word after "<<" of the current line, or null for other lines.
            private string Word(out string rest)
            {
                var text = Lines[Index].Text;
                rest = null;
                if (!text.StartsWith("<<") || !text.EndsWith(">>") || text.Length < 4)
                {
                    return null;
                }
                var inner = text.Substring(2, text.Length - 4).Trim();
                var word = new string(inner.TakeWhile(char.IsLetterOrDigit).ToArray());
                rest = inner.Substring(word.Length).Trim();
                if (word == "else" && rest.StartsWith("if"))
                {
                    rest = rest.Substring(2);
                    return "elseif";
                }
                return word;
            }

            /// <summary>Parses statements indented deeper than parentIndent up to an else/endif; returns the block id.</summary>
            public int Block(int parentIndent)
            {
                var block = new List<Stmt>();
                Node.Blocks.Add(block);
                var id = Node.Blocks.Count - 1;
                while (Index < Lines.Count && Lines[Index].Indent > parentIndent)
                {
                    var text = Lines[Index].Text;
                    var word = Word(out var rest);
                    if (BlockEnds.Contains(word))
                    {
                        break;
                    }
                    if (text.StartsWith("->"))
                    {
                        block.Add(Options());
                        continue;
                    }
                    Index++;
                    if (word == "if")
                    {
                        block.Add(If(rest, parentIndent));
                    }
                    else if (word == "set")
                    {
                        var set = SetStatement.Match(text.Substring(2, text.Length - 4).Trim());
                        if (!set.Success)
                        {
                            throw new InvalidOperationException("Bad set statement: " + text);
                        }
                        block.Add(new Stmt { Kind = 'S', Text = set.Groups[1].Value, Expr = Expression(Dialogue, set.Groups[2].Value) });
                    }
                    else if (word == "jump" || word == "stop")
                    {
                        block.Add(new Stmt { Kind = word == "jump" ? 'J' : 'E', Text = rest });
                    }
                    else if (word != null)
                    {
                        block.Add(new Stmt { Kind = 'C', Text = text.Substring(2, text.Length - 4).Trim() });
                    }
                    else if (text.StartsWith("[[") && text.EndsWith("]]"))
                    {
                        block.Add(new Stmt { Kind = 'J', Text = text.Substring(2, text.Length - 4).Trim() });
                    }
                    else
                    {
                        block.Add(new Stmt { Kind = 'L', Text = text });
                    }
                }
                return id;
            }

            private Stmt If(string condition, int parentIndent)
            {
                var stmt = new Stmt { Kind = 'I' };
                var cond = Expression(Dialogue, condition);
                while (true)
                {
                    stmt.Conds.Add(cond);
                    stmt.Blocks.Add(Block(parentIndent));
                    string rest = null;
                    var word = Index < Lines.Count ? Word(out rest) : null;
                    if (!BlockEnds.Contains(word))
                    {
                        throw new InvalidOperationException("<<if " + condition + ">> has no <<endif>>");
                    }
                    Index++;
                    if (word == "endif")
                    {
                        return stmt;
                    }
                    cond = word == "else" ? null : Expression(Dialogue, rest);
                }
            }

            // Consecutive "-> text [<<if cond>>]" lines at one indent, each with its deeper-indented body.
            private Stmt Options()
            {
                var stmt = new Stmt { Kind = 'O' };
                var indent = Lines[Index].Indent;
                while (Index < Lines.Count && Lines[Index].Indent == indent && Lines[Index].Text.StartsWith("->"))
                {
                    var text = Lines[Index++].Text.Substring(2).Trim();
                    var condition = OptionCondition.Match(text);
                    stmt.Conds.Add(condition.Success ? Expression(Dialogue, condition.Groups[1].Value) : null);
                    stmt.Texts.Add(condition.Success ? text.Substring(0, condition.Index).TrimEnd() : text);
                    stmt.Blocks.Add(Block(indent));
                }
                return stmt;
            }
        }

        /// <summary>Compiles one expression; throws InvalidOperationException when text is not one.</summary>
        public static Func<Value> Expression(Dialogue dialogue, string text)
        {
            var tokens = new List<(char Kind, string Text)>();
            var position = 0;
            for (var m = Token.Match(text); m.Success && m.Length > 0; m = Token.Match(text, position))
            {
                position += m.Length;
                var kind = "nsvio"[Enumerable.Range(1, 5).First(g => m.Groups[g].Success) - 1];
                var word = m.Groups[4].Value;
                tokens.Add(WordOperators.TryGetValue(word, out var op) ? ('o', op) : (kind, m.Value.Trim()));
            }
            if (text.Substring(position).Trim() != "" || tokens.Count == 0)
            {
                throw new InvalidOperationException("Not an expression: " + text);
            }
            var parser = new ExpressionParser { Dialogue = dialogue, Tokens = tokens };
            // This stub turns each expression into nested closures that are evaluated afresh on
            // every call, whereas Yarn Spinner compiles expressions into instructions that its
            // virtual machine runs.
            var expression = parser.Binary(0);
            if (parser.Index < tokens.Count)
            {
                throw new InvalidOperationException("Not an expression: " + text);
            }
            return expression;
        }

        private class ExpressionParser
        {
            public Dialogue Dialogue;
            public List<(char Kind, string Text)> Tokens;
            public int Index;

            private bool Accept(string op)
            {
                if (Index < Tokens.Count && Tokens[Index].Kind == 'o' && Tokens[Index].Text == op)
                {
                    Index++;
                    return true;
                }
                return false;
            }

            private void Expect(string op)
            {
                if (!Accept(op))
                {
                    throw new InvalidOperationException("Expected " + op);
                }
            }

            public Func<Value> Binary(int level)
            {
                if (level == Levels.Length)
                {
                    return Unary();
                }
                var left = Binary(level + 1);
                while (Index < Tokens.Count && Tokens[Index].Kind == 'o' && Levels[level].Contains(Tokens[Index].Text))
                {
                    var op = Tokens[Index++].Text;
                    left = Combine(left, Binary(level + 1), op);
                }
                return left;
            }

            private static Func<Value> Combine(Func<Value> a, Func<Value> b, string op) => op switch
            {
                "||" => () => new Value(a().AsBool || b().AsBool),
                "&&" => () => new Value(a().AsBool && b().AsBool),
                "==" => () => new Value(a().Equals(b())),
                "!=" => () => new Value(!a().Equals(b())),
                "<" => () => new Value(a() < b()),
                "<=" => () => new Value(a() <= b()),
                ">" => () => new Value(a() > b()),
                ">=" => () => new Value(a() >= b()),
                "+" => () => a() + b(),
                "-" => () => a() - b(),
                "*" => () => a() * b(),
                "/" => () => a() / b(),
                _ => () => a() % b()
            };

            private Func<Value> Unary()
            {
                if (Accept("-"))
                {
                    var operand = Unary();
                    return () => -operand();
                }
                if (Accept("!"))
                {
                    var operand = Unary();
                    return () => new Value(!operand().AsBool);
                }
                if (Accept("("))
                {
                    var inner = Binary(0);
                    Expect(")");
                    return inner;
                }
                if (Index >= Tokens.Count)
                {
                    throw new InvalidOperationException("Unexpected end of expression");
                }
                var (kind, text) = Tokens[Index++];
                var dialogue = Dialogue;
                switch (kind)
                {
                    case 'n':
                        var number = new Value(float.Parse(text, CultureInfo.InvariantCulture));
                        return () => number;
                    case 's':
                        var str = new Value(text.Substring(1, text.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\"));
                        return () => str;
                    case 'v':
                        // The stored object itself, so functions can write into a variable argument.
                        return () => dialogue.Storage.GetValue(text) ?? new Value();
                    case 'i' when text == "true" || text == "false":
                        var flag = new Value(text == "true");
                        return () => flag;
                    case 'i' when text == "null":
                        return () => new Value();
                    case 'i' when Accept("("):
                        var args = new List<Func<Value>>();
                        if (!Accept(")"))
                        {
                            do
                            {
                                args.Add(Binary(0));
                            }
                            while (Accept(","));
                            Expect(")");
                        }
                        return () => (dialogue.library.GetFunction(text) ?? throw new InvalidOperationException("Unknown function: " + text))
                            .Invoke(args.Select(a => a()).ToArray());
                }
                throw new InvalidOperationException("Unexpected " + text);
            }
        }
    }
}

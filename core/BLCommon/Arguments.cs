using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BLCommon
{
  /// <summary>
  /// Command-line switches: "-name" or "--name", followed by the switch's values up to the next
  /// switch. A switch may be repeated, and its values add up.
  /// </summary>
  public class Arguments
  {
    private readonly Dictionary<string, List<string>> mSwitches = new Dictionary<string, List<string>>();

    public Arguments(string[] _args)
    {
      Parse(_args ?? new string[0]);
    }

    /// <summary>
    /// A whole command line: tokens are split at white space, and double quotes group a token.
    /// </summary>
    public Arguments(string _command_line)
    {
      Parse(Split(_command_line ?? string.Empty));
    }

    /// <summary>
    /// Every value of the switch, an empty sequence when it is absent or given without a value.
    /// </summary>
    public IEnumerable<string> this[string _name]
    {
      get
      {
        if (mSwitches.TryGetValue(_name.ToLowerInvariant(), out List<string> values))
        {
          return values.ToArray();
        }

        return Enumerable.Empty<string>();
      }
    }

    private void Parse(IEnumerable<string> _tokens)
    {
      List<string> current = null;

      foreach (string token in _tokens)
      {
        if (token.Length > 1 && token[0] == '-')
        {
          string name = token.TrimStart('-').ToLowerInvariant();
          if (!mSwitches.TryGetValue(name, out current))
          {
            current = new List<string>();
            mSwitches.Add(name, current);
          }
        }
        else
        {
          // Tokens before the first switch (the program's path) belong to no switch.
          current?.Add(token);
        }
      }
    }

    private static List<string> Split(string _command_line)
    {
      var tokens = new List<string>();
      var token = new StringBuilder();
      bool quoted = false;
      bool any = false;

      foreach (char c in _command_line)
      {
        if (c == '"')
        {
          quoted = !quoted;
          any = true;
        }
        else if (char.IsWhiteSpace(c) && !quoted)
        {
          if (any)
          {
            tokens.Add(token.ToString());
          }
          token.Clear();
          any = false;
        }
        else
        {
          token.Append(c);
          any = true;
        }
      }

      if (any)
      {
        tokens.Add(token.ToString());
      }

      return tokens;
    }
  }
}

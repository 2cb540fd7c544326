/*
 * Turns an RTF help text into paragraphs of runs for display. Parse walks the string once,
 * collecting characters in a buffer. Flush turns that buffer into a run with the current bold and
 * italic flags whenever formatting or group nesting changes. EndParagraph closes a paragraph at
 * each \par and at the end. A stack restores bold and italic when a group closes, and a depth
 * counter drops whole groups such as font tables or \* destinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelnoTix.MailClient.IxneVio.Services;

public sealed record HelpRun(string Text, bool Bold, bool Italic);

public sealed record HelpParagraph(bool Bullet, IReadOnlyList<HelpRun> Runs);

/// <summary>
/// Der Hilfetext in Absätze und Textläufe; Schrifttabellen, Bilder und
/// andere fremde Gruppen werden übergangen.
/// </summary>
public static class HelpRtf
{
    private static readonly HashSet<string> SkipGroups = new(StringComparer.Ordinal)
    {
        "fonttbl", "colortbl", "stylesheet", "info", "pict", "object"
    };

    public static List<HelpParagraph> Parse(string rtf)
    {
        List<HelpParagraph> paragraphs = [];
        List<HelpRun> runs = [];
        StringBuilder text = new();
        bool bullet = false;
        bool bold = false;
        bool italic = false;

        void Flush()
        {
            if (text.Length > 0)
            {
                runs.Add(new HelpRun(text.ToString(), bold, italic));
            }
            text.Clear();
        }

        void EndParagraph()
        {
            Flush();
            if (runs.Count > 0)
            {
                paragraphs.Add(new HelpParagraph(bullet, [.. runs]));
            }
            runs.Clear();
        }

        Stack<(bool Bold, bool Italic)> states = new();
        // Depth inside a skipped group; while it is above zero every character is dropped, and a
        // backslash also drops the character after it so escaped braces don't change the depth.
        int skipping = 0;
        for (int i = 0; i < rtf.Length; i++)
        {
            char c = rtf[i];
            if (skipping > 0)
            {
                if (c == '\\' && i + 1 < rtf.Length)
                {
                    i++;
                }
                else if (c == '{')
                {
                    skipping++;
                }
                else if (c == '}')
                {
                    skipping--;
                }
                continue;
            }
            if (c == '\n' || c == '\r')
            {
                continue;
            }
            if (c == '{')
            {
                Flush();
                // Formatting set inside the group is undone when the matching closing brace pops
                // this pair.
                states.Push((bold, italic));
                if (i + 1 < rtf.Length && rtf[i + 1] == '\\')
                {
                    int j = i + 2;
                    StringBuilder word0 = new();
                    // Reads the group's first control word: for "{\*\fldinst" the loop stops at
                    // the second backslash and yields "*", and for "{\fonttbl" it yields
                    // "fonttbl".
                    while (j < rtf.Length && (char.IsLetter(rtf[j]) || rtf[j] == '*'))
                    {
                        word0.Append(rtf[j++]);
                    }
                    string w = word0.ToString();
                    if (w == "*" || SkipGroups.Contains(w))
                    {
                        skipping = 1;
                    }
                }
                continue;
            }
            if (c == '}')
            {
                Flush();
                if (states.Count > 0)
                {
                    (bold, italic) = states.Pop();
                }
                continue;
            }
            if (c != '\\')
            {
                text.Append(c);
                continue;
            }
            if (i + 1 >= rtf.Length)
            {
                continue;
            }
            char next = rtf[i + 1];
            if (next is '\\' or '{' or '}')
            {
                text.Append(next);
                i++;
                continue;
            }
            if (next == '\'' && i + 3 < rtf.Length)
            {
                // "\'hh" is a single byte read as Windows-1252; "\'e9" gives 'é'. Invalid hex is
                // dropped but its two characters are still consumed.
                if (int.TryParse(rtf.AsSpan(i + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out int code))
                {
                    text.Append(CodePagesEncodingProvider.Instance.GetEncoding(1252)!.GetString(new[] { (byte)code }));
                }
                i += 3;
                continue;
            }
            // Other control symbols, such as "\~" or "\-", are dropped together with their one
            // character.
            if (!char.IsLetter(next))
            {
                i++;
                continue;
            }
            int j2 = i + 1;
            StringBuilder word = new();
            while (j2 < rtf.Length && char.IsLetter(rtf[j2]))
            {
                word.Append(rtf[j2++]);
            }
            StringBuilder number = new();
            if (j2 < rtf.Length && rtf[j2] == '-')
            {
                number.Append(rtf[j2++]);
            }
            while (j2 < rtf.Length && char.IsDigit(rtf[j2]))
            {
                number.Append(rtf[j2++]);
            }
            // A lone "-" is not a number, so "\b-" acts like "\b" and turns bold on, while "\b0"
            // turns it off.
            bool hasNumber = number.Length > 0 && number.ToString() != "-";
            int value = hasNumber ? int.Parse(number.ToString()) : 0;
            // A single space after a control word is its delimiter and is consumed; otherwise i
            // stops on the word's last character, and the loop's increment resumes at the next
            // one.
            int end = j2 < rtf.Length && rtf[j2] == ' ' ? j2 : j2 - 1;
            switch (word.ToString())
            {
                case "b": Flush(); bold = !hasNumber || value != 0; break;
                case "i": Flush(); italic = !hasNumber || value != 0; break;
                case "par": EndParagraph(); break;
                // The bullet state is read only when the paragraph ends, so the flag in force at
                // \par decides the whole paragraph.
                case "pard": bullet = false; break;
                case "bullet": bullet = true; break;
                case "tab":
                    // A tab becomes a space only after content in the current paragraph, so
                    // leading tabs add nothing.
                    if (runs.Count > 0 || text.Length > 0)
                    {
                        text.Append(' ');
                    }
                    break;
                case "line": text.Append('\n'); break;
                case "u":
                    text.Append((char)(short)value);
                    if (end + 4 < rtf.Length && rtf[end + 1] == '\\' && rtf[end + 2] == '\'')
                    {
                        end += 4;
                    }
                    else if (end + 1 < rtf.Length && rtf[end + 1] != '\\' && rtf[end + 1] != '{' && rtf[end + 1] != '}')
                    {
                        end++;
                    }
                    break;
            }
            i = end;
        }
        // Text after the last \par still forms a final paragraph.
        EndParagraph();
        return paragraphs;
    }
}

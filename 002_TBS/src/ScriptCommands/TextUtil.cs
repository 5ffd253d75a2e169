/*
 * Word-wraps single-line strings into a UILabel by inserting newlines at spaces so each line stays
 * within maxLength characters. Strings that already contain a newline, or that fit within
 * maxLength, are added unchanged. Both methods reuse one static StringBuilder that is emptied
 * before each wrap. SetupTextLabelFixed also widens each line's window by the characters of
 * embedded <...> tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AngelXNA.UI;

namespace TBS.ScriptCommands
{
	public class TextUtil
	{
		static private StringBuilder s_strBuilder = new StringBuilder(90);

		public static bool IsFormatted(string s)
		{
			return s.Contains("\n");
		}

		public static void SetupTextLabel(UILabel textLabel, string s, int maxLength)
		{
			if (s == null)
			{
				return;
			}

			textLabel.Clear();

			if (IsFormatted(s))
			{
				textLabel.AddText(s);
				return;
			}

			if (s.Length <= maxLength)
			{
				textLabel.AddText(s);
				return;
			}

			int findWordNearIndex = maxLength;
			int startIndex = 0;
			s_strBuilder.Remove(0, s_strBuilder.Length);

			// Each pass looks for the last space in indices startIndex+1 through
			// startIndex+maxLength; e.g. "aaa bbb ccc" with maxLength 5 breaks at index 3, then 7,
			// giving "aaa\nbbb\nccc".
			while (startIndex + maxLength < s.Length)
			{
				int spaceIndex = s.LastIndexOf(' ', findWordNearIndex, maxLength);

				// No space in the window (-1) stops wrapping, and the remaining text is appended
				// as one unbroken line.
				if (spaceIndex <= 0)
				{
					break;
				}

				s_strBuilder.Append(s.Substring(startIndex, spaceIndex - startIndex));
				s_strBuilder.Append("\n");
				// Steps past the break space and any run of spaces after it so the next line
				// starts on a word, without indexing past the last character.
				do
				{
					if (spaceIndex >= s.Length - 1)
					{
						break;
					}
					spaceIndex++;
				}
				while (s[spaceIndex] == ' ');

				startIndex = spaceIndex;
				findWordNearIndex = startIndex + maxLength;
			}

			if (startIndex < s.Length)
			{
				s_strBuilder.Append(s.Substring(startIndex, s.Length - startIndex));
			}

			textLabel.AddText(s_strBuilder.ToString());
		}

		public static void SetupTextLabelFixed(UILabel textLabel, string s, int maxLength)
		{
			if (s == null)
			{
				return;
			}

			textLabel.Clear();

			if (IsFormatted(s))
			{
				textLabel.AddText(s);
				return;
			}

			if (s.Length <= maxLength)
			{
				textLabel.AddText(s);
				return;
			}

			int findWordNearIndex = maxLength;
			int startIndex = 0;
			s_strBuilder.Remove(0, s_strBuilder.Length);

			while (startIndex + maxLength < s.Length)
			{
				// This search only tests that the plain window holds a space; the break itself is
				// searched again below with the tag allowance.
				int spaceIndex = s.LastIndexOf(' ', findWordNearIndex, maxLength);

				if (spaceIndex <= 0)
				{
					break;
				}

				int i = startIndex;
				int extra = 0;

				// scan for symbols <N> because they show up as embedded in the text, only short one character let's not bother scanning past them
				for (; i < s.Length - 1 && i < findWordNearIndex + extra; i++)
				{
					if (s[i] == '<')
					{
						for (; i < s.Length - 1; i++)
						{
							extra++;
							if (s[i] == '>')
							{
								break;
							}
						}
						// ending tag itself, also take into account length of this symbol
						extra++;
					}
				}

				int substrSpace = s.Length - startIndex;

				// When the widened window reaches past the end, the whole rest of the string
				// becomes this line.
				if (findWordNearIndex + extra < s.Length)
				{
					substrSpace = s.LastIndexOf(' ', findWordNearIndex + extra, maxLength + extra);
					substrSpace -= startIndex;
				}

				string subs = s.Substring(startIndex, substrSpace);
				s_strBuilder.Append(subs);
				s_strBuilder.Append("\n");

				// Skips the spaces after the break so the next line starts on a word.
				while (startIndex + substrSpace < s.Length - 1 && s[startIndex + substrSpace] == ' ')
				{
					substrSpace++;
				}

				startIndex += substrSpace;
				findWordNearIndex = startIndex + maxLength;
			}

			if (startIndex < s.Length)
			{
				s_strBuilder.Append(s.Substring(startIndex, s.Length - startIndex));
			}

			textLabel.AddText(s_strBuilder.ToString());
		}
	}
}

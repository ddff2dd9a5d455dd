/*
 * Turns text into rows of font glyphs for an LCD-style display. Each line splits on '\n', and each
 * character is matched on its code cast to a byte. A character with no glyph leaves null in its
 * slot. For example, "AB\nC" gives rows of length 2 and 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginFarSight
{
    public abstract class Font
    {
        public abstract List<FontCharacter> Characters { get; }
        public abstract CursorCharacter GetCursor();

        /// <summary>
        /// uses the Characters fonts, returns a matrix to be used in LCD display
        /// </summary>
        internal FontCharacter[][] GetCharacters(string output)
        {
            string[] lines = output.Split('\n');
            List<FontCharacter[]> result = new List<FontCharacter[]>();
            foreach (string s in lines)
            {
                FontCharacter[] row = new FontCharacter[s.Length];
                for (int i = 0; i < s.Length; ++i)
                {
                    // The byte cast keeps only the low 8 bits, so U+0100 is looked up as 0.
                    FontCharacter value = Characters.FirstOrDefault(x => x.CharacterIndex == (byte)s[i]);
                    if (value != null)
                        row[i] = value;
                }
                result.Add(row);
            }
            return result.ToArray();
        }
    }
}

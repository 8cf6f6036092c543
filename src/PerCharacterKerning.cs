/*
 * Pairs one character, stored as a string, with a kerning value; GetChar returns only the first
 * character and fails if First is empty.
 */
using System;

[Serializable]
public class PerCharacterKerning
{
    public string First = string.Empty;
    public float Second;

    public PerCharacterKerning(string character, float kerning)
    {
        First = character;
        Second = kerning;
    }

    public PerCharacterKerning(char character, float kerning)
    {
        First = string.Empty + character;
        Second = kerning;
    }

    public char GetChar()
    {
        return First[0];
    }

    public float GetKerningValue()
    {
        return Second;
    }
}

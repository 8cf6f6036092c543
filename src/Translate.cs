/*
 * Builds machine-translated copies of a two-column localisation table. Start reads the table's
 * value column into m_textList and marks in m_exceptSet the rows whose key is in the exception
 * list. The two context-menu commands then run a coroutine that writes one output file per
 * language: excepted values are copied unchanged, and every other value is sent piece by piece to
 * the public Google translate endpoint. Both commands work only in play mode and depend on Start
 * having filled the lists first. The output has the language name on its first line, then one line
 * per table row in table order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Translate : MonoBehaviour
{
    /// <summary>
    /// CSV table whose rows are key,value pairs; its first row is dropped as a header.
    /// </summary>
    public TextAsset originAsset;
    /// <summary>
    /// Optional list of keys, one per line, whose values are copied untranslated; blank lines are
    /// ignored and keys must match exactly, with no trimming.
    /// </summary>
    public TextAsset exceptAsset;
    /// <summary>
    /// Folder for the output; the file name is the language name plus .txt.
    /// </summary>
    public string outputPath;

    public SystemLanguage systemLanguage;
    /// <summary>
    /// Name and service code used by TranslateCustom; the name becomes both the output file name
    /// and the file's first line.
    /// </summary>
    public string customName = "Hindi";
    public string customCode = "hi";

    /// <summary>
    /// Values in accepted-row order; an index here is a row's position among the two-field rows,
    /// not its line in the CSV.
    /// </summary>
    List<string> m_textList;
    /// <summary>
    /// Indices into m_textList of the rows to copy unchanged.
    /// </summary>
    HashSet<int> m_exceptSet = new HashSet<int>();

    void Start()
    {
        HashSet<string> exceptSet = new HashSet<string>();
        if (exceptAsset != null)
        {
            // Splitting on both characters turns a CRLF ending into an extra empty entry, which
            // the check below drops.
            string[] lines = exceptAsset.text.Split(new[] { '\n', '\r' });
            for (int i = 0; i < lines.Length; i++)
            {
                if (string.IsNullOrEmpty(lines[i]) == false)
                {
                    exceptSet.Add(lines[i]);
                }
            }
        }

        if (originAsset != null)
        {
            ByteReader reader = new ByteReader(originAsset.bytes);
            // The first row is read and then overwritten before use, so it is skipped as a header.
            var words = reader.ReadCSV();
            m_textList = new List<string>(700);
            words = reader.ReadCSV();
            while (words != null)
            {
                // Rows with any other field count are logged and left out, so later indices shift
                // down; for example, if the third data row has three fields, the fourth data row
                // gets index 2.
                if (words.size == 2)
                {
                    if (exceptSet.Contains(words[0]))
                    {
                        // Count before the add is the index the value is about to take, which
                        // keeps this set aligned with m_textList.
                        m_exceptSet.Add(m_textList.Count);
                    }

                    m_textList.Add(words[1]);
                }
                else
                {
                    Debug.LogError("invalid csv line count");
                }

                words = reader.ReadCSV();
            }
        }
        else
        {
            Debug.LogError("Localization file not found");
        }
    }

    /// <summary>
    /// Runs from the component's context menu; it needs play mode because translation runs as a
    /// coroutine and the table is loaded in Start.
    /// </summary>
    [ContextMenu("Translate Selected")]
    public void TranslateSelected()
    {
        if (Application.isPlaying == true)
        {
            // An empty code means the language has no entry in GetTargetCode, as with
            // SystemLanguage.English.
            string targetCode = GetTargetCode(systemLanguage);
            if (string.IsNullOrEmpty(targetCode))
            {
                Debug.LogWarning("Unsupported language " + systemLanguage);
            }
            else
            {
                // The enum name becomes the file name, so Japanese writes Japanese.txt.
                StartCoroutine(Process(systemLanguage.ToString(), targetCode));
            }
        }
        else
        {
            Debug.LogWarning("Application.isPlaying : false");
        }
    }

    /// <summary>
    /// Uses customName and customCode directly, for languages that GetTargetCode has no entry for;
    /// both must be non-empty.
    /// </summary>
    [ContextMenu("Translate Custom")]
    public void TranslateCustom()
    {
        if (Application.isPlaying == true)
        {
            if (string.IsNullOrEmpty(customName) || string.IsNullOrEmpty(customCode))
            {
                Debug.LogWarning("customName or customCode is empty");
            }
            else
            {
                StartCoroutine(Process(customName, customCode));
            }
        }
        else
        {
            Debug.LogWarning("Application.isPlaying : false");
        }
    }

    IEnumerator Process(string language, string target)
    {
        Debug.Log("translate : " + language);
        yield return null;

        // For example, outputPath out with language Hindi gives out/Hindi.txt; File.CreateText
        // replaces any existing file of that name.
        string path = Path.Combine(outputPath, language + ".txt");
        StreamWriter s = File.CreateText(path);
        try
        {
        s.WriteLine(language);

        for (int i = 0; i < m_textList.Count; ++i)
        {
            if (m_exceptSet.Contains(i))
            {
                // Excepted values are written exactly as stored.
                s.Write(m_textList[i]);
            }
            else
            {
                // Each line of a multi-line value is translated on its own and rejoined with a
                // literal backslash-n, so the row stays on one output line: a value with a newline
                // between A and B is written as the translation of A, the two characters backslash
                // and n, then the translation of B.
                string[] list = m_textList[i].Split(new[] { '\n' });
                for (int j = 0; j < list.Length; ++j)
                {
                    if (j > 0)
                    {
                        s.Write("\\n");
                    }

                    // The source language is fixed to English. Yielding the inner coroutine waits
                    // for its request, so pieces are written in order; a failed request writes an
                    // empty string.
                    yield return Process("en", target, list[j], (text) =>
                    {
                        s.Write(text);
                    });
                }
            }

            // Ends the row whether or not it was translated, keeping one output line per table
            // row.
            s.WriteLine();
            Debug.LogFormat("progress : {0}/{1}", i + 1, m_textList.Count);
        }

        }
        finally
        {
            s.Close();
        }
        Debug.Log("complete.");
    }

    /// <summary>
    /// Variant that lets the service detect the source language. It reads only the first segment of
    /// the reply and passes null to the callback on any failure, where the four-argument version
    /// passes an empty string.
    /// </summary>
    public IEnumerator Process(string targetLang, string sourceText, Action<string> callbak)
    {
        string sourceLang = "auto";
        // The text is URL-escaped so that spaces, ampersands and newlines survive as a single
        // query parameter.
        string url = "https://translate.googleapis.com/translate_a/single?client=gtx&sl=" + sourceLang + "&tl=" + targetLang + "&dt=t&q=" + WWW.EscapeURL(sourceText);

        var www = new WWW(url);
        yield return www;

        string translatedText = null;
        if (www.isDone == true)
        {
            if (string.IsNullOrEmpty(www.error) == true)
            {
                // The reply is read as nested arrays: element 0 is the list of segments, and each
                // segment's element 0 is translated text. Any other shape leaves the result null,
                // and the raw reply is logged.
                var ret = Prime31.Json.decode(www.text) as Prime31.JsonArray;
                if (ret != null)
                {
                    var body = ret[0] as Prime31.JsonArray;
                    if (body != null)
                    {
                        var section = body[0] as Prime31.JsonArray;
                        if (section != null)
                        {
                            translatedText = section[0] as string;
                        }
                    }
                }

                if (translatedText == null)
                {
                    Debug.LogWarning(www.text);
                }
            }
            else
            {
                Debug.LogWarning(www.error);
            }
        }

        // Called on every path, including errors, so a waiting caller always receives a value.
        callbak(translatedText);
    }

    /// <summary>
    /// Translates one piece of text and reports it through the callback; if the callback is null,
    /// no request is made.
    /// </summary>
    public IEnumerator Process(string sourceLang, string targetLang, string sourceText, Action<string> callbak)
    {
        if (callbak == null)
        {
            yield break;
        }

        // Empty pieces, such as the gap between two consecutive newlines, skip the request and
        // produce nothing.
        if (string.IsNullOrEmpty(sourceText))
        {
            callbak(string.Empty);
            yield break;
        }

        string url = "https://translate.googleapis.com/translate_a/single?client=gtx&sl=" + sourceLang + "&tl=" + targetLang + "&dt=t&q=" + WWW.EscapeURL(sourceText);

        var www = new WWW(url);
        yield return www;

        string translatedText = string.Empty;
        if (www.isDone == true)
        {
            if (string.IsNullOrEmpty(www.error) == true)
            {
                var ret = Prime31.Json.decode(www.text) as Prime31.JsonArray;
                if (ret != null)
                {
                    var body = ret[0] as Prime31.JsonArray;
                    if (body != null)
                    {
                        // Joins the first element of every segment, so a reply split into several
                        // segments comes back whole; entries that are not arrays are skipped.
                        for (int i = 0; i < body.Count; ++i)
                        {
                            var section = body[i] as Prime31.JsonArray;
                            if (section != null)
                            {
                                translatedText += section[0] as string;
                            }
                        }
                    }
                }

                // An empty result is logged with the raw reply but still passed on, leaving a
                // blank where the translation would go.
                if (string.IsNullOrEmpty(translatedText))
                {
                    Debug.LogWarning(www.text);
                }
            }
            else
            {
                Debug.LogWarning(www.error);
            }
        }

        callbak(translatedText);
    }

    /// <summary>
    /// Maps a Unity language to the code the service expects. Languages not listed, including
    /// English, return an empty string, which TranslateSelected treats as unsupported. Chinese and
    /// ChineseSimplified both map to the same code.
    /// </summary>
    public string GetTargetCode(SystemLanguage language)
    {
        switch (language)
        {
        case SystemLanguage.Afrikaans: return "af";
        case SystemLanguage.Arabic: return "ar";
        case SystemLanguage.Basque: return "eu";
        case SystemLanguage.Belarusian: return "be";
        case SystemLanguage.Bulgarian: return "bg";
        case SystemLanguage.Catalan: return "ca";
        case SystemLanguage.Chinese: return "zh-CN";
        case SystemLanguage.ChineseSimplified: return "zh-CN";
        case SystemLanguage.ChineseTraditional: return "zh-TW";
        case SystemLanguage.Czech: return "cs";
        case SystemLanguage.Danish: return "da";
        case SystemLanguage.Dutch: return "nl";
        case SystemLanguage.Estonian: return "et";
        case SystemLanguage.Finnish: return "fi";
        case SystemLanguage.French: return "fr";
        case SystemLanguage.German: return "de";
        case SystemLanguage.Greek: return "el";
        case SystemLanguage.Hebrew: return "iw";
        case SystemLanguage.Hungarian: return "hu";
        case SystemLanguage.Icelandic: return "is";
        case SystemLanguage.Indonesian: return "id";
        case SystemLanguage.Italian: return "it";
        case SystemLanguage.Japanese: return "ja";
        case SystemLanguage.Korean: return "ko";
        case SystemLanguage.Latvian: return "lv";
        case SystemLanguage.Lithuanian: return "lt";
        case SystemLanguage.Norwegian: return "no";
        case SystemLanguage.Polish: return "pl";
        case SystemLanguage.Portuguese: return "pt";
        case SystemLanguage.Romanian: return "ro";
        case SystemLanguage.Russian: return "ru";
        case SystemLanguage.SerboCroatian: return "hr";
        case SystemLanguage.Slovak: return "sk";
        case SystemLanguage.Slovenian: return "sl";
        case SystemLanguage.Spanish: return "es";
        case SystemLanguage.Swedish: return "sv";
        case SystemLanguage.Thai: return "th";
        case SystemLanguage.Turkish: return "tr";
        case SystemLanguage.Ukrainian: return "uk";
        case SystemLanguage.Vietnamese: return "vi";
        }

        return string.Empty;
    }
}

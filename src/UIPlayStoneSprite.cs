/*
 * Maps stone primary and secondary attributes, stone types and rank indices to sprites. The
 * inspector arrays are copied into dictionaries in Start, and the Get methods look sprites up
 * there, returning null for any key without an entry or before Start has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen;

public class UIPlayStoneSprite : MonoBehaviour
{
    [Serializable]
    public class PrimaryRes
    {
        public PrimaryAttribute attr;
        public Sprite sprite;
    }

    [Serializable]
    public class SecondaryRes
    {
        public SecondaryAttribute attr;
        public Sprite sprite;
    }

    [Serializable]
    public class TypeRes
    {
        public StoneType type;
        public Sprite sprite;
    }

    [Serializable]
    public class RankRes
    {
        public int index;
        public Sprite sprite;
    }

    public PrimaryRes[] primarySprites;
    public SecondaryRes[] secondarySprites;
    public TypeRes[] typeSprites;
    public RankRes[] rankSprites;

    Dictionary<PrimaryAttribute, Sprite> m_primary = new Dictionary<PrimaryAttribute, Sprite>();
    Dictionary<SecondaryAttribute, Sprite> m_secondary = new Dictionary<SecondaryAttribute, Sprite>();
    Dictionary<StoneType, Sprite> m_type = new Dictionary<StoneType, Sprite>();
    Dictionary<int, Sprite> m_rank = new Dictionary<int, Sprite>();

    void Start()
    {
        for (int i = 0; i < primarySprites.Length; i++)
        {
            // Dictionary.Add throws on a repeated key, so each attr, type or index must appear
            // once in its array; a duplicate stops Start at that entry and leaves the later tables
            // unfilled.
            m_primary.Add(primarySprites[i].attr, primarySprites[i].sprite);
        }
        for (int i = 0; i < secondarySprites.Length; i++)
        {
            m_secondary.Add(secondarySprites[i].attr, secondarySprites[i].sprite);
        }
        for (int i = 0; i < typeSprites.Length; i++)
        {
            m_type.Add(typeSprites[i].type, typeSprites[i].sprite);
        }
        for (int i = 0; i < rankSprites.Length; i++)
        {
            m_rank.Add(rankSprites[i].index, rankSprites[i].sprite);
        }
    }

    public Sprite GetPrimary(PrimaryAttribute attr)
    {
        Sprite sprite;
        // TryGetValue leaves sprite null when the key is missing, so callers must handle a null
        // sprite.
        m_primary.TryGetValue(attr, out sprite);
        return sprite;
    }

    public Sprite GetSecondary(SecondaryAttribute attr)
    {
        Sprite sprite;
        m_secondary.TryGetValue(attr, out sprite);
        return sprite;
    }

    public Sprite GetType(StoneType type)
    {
        Sprite sprite;
        m_type.TryGetValue(type, out sprite);
        return sprite;
    }

    public Sprite GetRank(int rank)
    {
        Sprite sprite;
        m_rank.TryGetValue(rank, out sprite);
        return sprite;
    }

    /// <summary>
    /// Editor menu command that renumbers the attribute arrays by position starting at enum value
    /// 1, so element 0 gets 1 and element 1 gets 2; type and rank arrays are left unchanged.
    /// </summary>
    [ContextMenu("Reset Primary")]
    void ResetStone()
    {
        for (int i = 0; i < primarySprites.Length; i++)
        {
            primarySprites[i].attr = (PrimaryAttribute)(i + 1);
        }

        for (int i = 0; i < secondarySprites.Length; i++)
        {
            secondarySprites[i].attr = (SecondaryAttribute)(i + 1);
        }
    }
}

/*
 * Keeps idle UINote objects in one queue per NoteType, so notes can be made ahead of play and
 * reused. GetNote takes a note from its type's queue, or calls the creation delegate when the
 * queue is empty, and records it as active. BOMB notes are tracked in their own list. ReleaseNote
 * returns one tracked note, ReleaseBomb returns every bomb, and Clear returns every tracked note
 * of any type. CreatPool must run for a type before GetNote or ReleaseNote use that type, because
 * each queue slot starts out null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PriveRen;

public class NotePool
{
    public delegate UINote CreateAction(NoteType type);

    private Queue<UINote>[] m_notePool;
    private List<UINote> m_actives = new List<UINote>(60);
    private List<UINote> m_bomb = new List<UINote>(10);

    private CreateAction onCreate;

    public NotePool(CreateAction createFunc)
    {
        // Slots are indexed by the NoteType cast to int, so every type used must map to 0 through
        // 4.
        int noteTypeCount = 5;
        m_notePool = new Queue<UINote>[noteTypeCount];

        onCreate = createFunc;
    }

    public void CreatPool(NoteType type, int count)
    {
        var queue = new Queue<UINote>(count);

        for (int i = 0; i < count; i++)
        {
            var note = onCreate(type);
            note.gameObject.SetActive(false);
            queue.Enqueue(note);
        }

        m_notePool[(int)type] = queue;
    }

    public UINote GetNote(NoteType type)
    {
        var pool = m_notePool[(int)type];
        // When the queue is empty, a new note is made on the spot and tracked like a pooled one,
        // so the pool grows. Unlike the notes made in CreatPool, it is not deactivated here.
        var note = (pool.Count > 0 ? pool.Dequeue() : onCreate(type));

        if (type == NoteType.BOMB)
        {
            m_bomb.Add(note);
        }
        else
        {
            m_actives.Add(note);
        }

        return note;
    }

    public void ReleaseNote(NoteType type, UINote note)
    {
        if (type == NoteType.BOMB)
        {
            // Only a note handed out by GetNote and not yet released goes back into the queue. A
            // repeated release just logs a warning, so a note never sits in a queue twice.
            if (m_bomb.Remove(note))
            {
                m_notePool[(int)type].Enqueue(note);
            }
            else
            {
                Debug.LogWarning("ReleaseNote - Unknown note");
            }
        }
        else
        {
            if (m_actives.Remove(note))
            {
                m_notePool[(int)type].Enqueue(note);
            }
            else
            {
                Debug.LogWarning("ReleaseNote - Unknown note");
            }
        }
    }

    public void ReleaseBomb()
    {
        if (m_bomb.Count > 0)
        {
            for(int i = 0; i < m_bomb.Count; i++)
            {
                // Bombs are reset before they are queued again. ReleaseNote does not reset, so
                // that is left to its caller.
                m_bomb[i].Reset();
                m_notePool[(int)NoteType.BOMB].Enqueue(m_bomb[i]);
            }

            m_bomb.Clear();
        }
    }

    public void Clear()
    {
        if(m_actives.Count > 0)
        {
            for (int i = 0; i < m_actives.Count; i++)
            {
                m_actives[i].Reset();
                // Each note goes back to the queue for its own noteType, so no type has to be
                // passed in.
                m_notePool[(int)m_actives[i].noteType].Enqueue(m_actives[i]);
            }

            m_actives.Clear();
        }

        if (m_bomb.Count > 0)
        {
            for (int i = 0; i < m_bomb.Count; i++)
            {
                m_bomb[i].Reset();
                m_notePool[(int)NoteType.BOMB].Enqueue(m_bomb[i]);
            }

            m_bomb.Clear();
        }
    }
}

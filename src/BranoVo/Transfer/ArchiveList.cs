/*
 * Keeps an in-memory list of path strings with a read cursor. add appends, get returns the entry
 * at the cursor and moves it forward, goto_beginning rewinds the cursor, and clear_list empties
 * the list and resets the cursor. A path and a mode are stored, and the finalizer closes whichever
 * reader or writer matches the mode if one was set.
 */
using System;
using System.IO;
using System.Collections.Generic;

class CArchiveList
{
    //File
    private String m_strPath;
    public List<String> m_strList = new List<string>();
    private StreamWriter m_swriter;
    private StreamReader m_sreader;
    private arcList_mode m_fmode;
    /// <summary>
    /// Both constructors set this to true; add, clear_list, get and goto_beginning each do nothing
    /// to the list or cursor while it is false.
    /// </summary>
    private bool m_bListUsed;
    private int m_nIndex;

    public CArchiveList()
    {
        m_strPath = String.Empty;
        m_fmode = arcList_mode.arc_none;
        m_bListUsed = true;
        m_nIndex = 0;
        m_strList = new List<string>();
    }

    public CArchiveList(string strPath, arcList_mode fmode)
    {
        m_strPath = strPath;
        m_fmode = fmode;
        m_bListUsed = true;
        m_nIndex = 0;
        m_strList = new List<string>();
    }

    ~CArchiveList()
    {
        if (m_fmode == arcList_mode.arc_read)
        {
            if (m_sreader != null)
                m_sreader.Close();
        }
        else if (m_fmode == arcList_mode.arc_write)
        {
            if (m_swriter != null)
                m_swriter.Close();
        }
        System.Console.WriteLine("I am in `CArchiveList()");
    }

    public int add(String strItem)
    {
        if (m_bListUsed)
            m_strList.Add(strItem);
        return 1;
    }

    public int clear_list()
    {
        if (m_bListUsed && m_strList.Count > 0)
        {
            m_strList.Clear();
            m_nIndex = 0;
        }
        return 1;
    }

    /// <summary>
    /// Returns 1 and writes the entry at the cursor into strPath, then advances. Once the cursor
    /// reaches Count it returns 0 and leaves strPath unchanged. For example, with two entries the
    /// third call returns 0.
    /// </summary>
    public int get(ref String strPath)
    {
        int nRetItem = 0;
        if (m_bListUsed && m_nIndex < m_strList.Count)
        {
            strPath = m_strList[m_nIndex];
            m_nIndex++;
            nRetItem = 1;
        }
        return nRetItem;
    }

    public int goto_beginning()
    {
        if (m_bListUsed)
            m_nIndex = 0;
        return 1;
    }

    public int SetPath(string strPath)
    {
        m_strPath = strPath;
        return 1;
    }

    public int set_mode(arcList_mode fmode)
    {
        m_fmode = fmode;
        return 1;
    }
}

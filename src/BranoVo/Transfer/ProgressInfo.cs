/*
 * Accumulates transfer progress. It holds totals for files and bytes, completed files and bytes,
 * and separate in-progress byte counts and paths for two current files. Bytes for a file in
 * progress go to its slot, 1 or 2, and are later folded into the completed size, which zeroes that
 * slot.
 */
using System;

class CProgressInfo
{
    private Int64 m_total_no_files;
    private Int64 m_no_of_files_complete;
    private Int64 m_total_size;
    private Int64 m_completed_size;
    /// <summary>
    /// Bytes done on the file in slot 1, kept apart from m_completed_size until
    /// add_cur_file1_size_to_completed_size merges them.
    /// </summary>
    private Int64 m_cur_file_completed_size1;
    private Int64 m_cur_file_completed_size2;
    private String m_strCurrentPath1;
    private String m_strCurrentPath2;

    private void SetNull()
    {
        m_total_no_files = 0;
        m_no_of_files_complete = 0;
        m_total_size = 0;
        m_completed_size = 0;
        m_cur_file_completed_size1 = 0;
        m_cur_file_completed_size2 = 0;
        m_strCurrentPath1 = String.Empty;
        m_strCurrentPath2 = String.Empty;
    }

    public CProgressInfo()
    {
        SetNull();
    }
    ~CProgressInfo()
    {
    }

    public void add_to_total_size(Int64 lSize)
    {
        m_total_size += lSize;
    }

    public void add_to_completed_size(Int64 lSize)
    {
        m_completed_size += lSize;
    }

    public void add_to_cur_file1_size(Int64 lSize)
    {
        m_cur_file_completed_size1 += lSize;
    }

    public void add_to_cur_file2_size(Int64 lSize)
    {
        m_cur_file_completed_size2 += lSize;
    }

    /// <summary>
    /// Zeroes the slot after merging, so a repeated call adds nothing. Example: completed 100 and
    /// slot 40 give completed 140 and slot 0.
    /// </summary>
    public void add_cur_file1_size_to_completed_size()
    {
        m_completed_size += m_cur_file_completed_size1;
        m_cur_file_completed_size1 = 0;
    }

    public void add_cur_file2_size_to_completed_size()
    {
        m_completed_size += m_cur_file_completed_size2;
        m_cur_file_completed_size2 = 0;
    }

    public Int64 get_total_files()
    {
        return m_total_no_files;
    }

    public Int64 get_total_size()
    {
        return m_total_size;
    }

    public void inc_completed_files(Int64 lFileCount = 1)
    {
        m_no_of_files_complete += lFileCount;
    }

    /// <summary>
    /// Overwrites rather than adds; with no argument it resets the slot to 0 before the next file
    /// starts.
    /// </summary>
    public void set_cur_file1_size(Int64 lSize = 0)
    {
        m_cur_file_completed_size1 = lSize;
    }

    public void set_cur_file2_size(Int64 lSize = 0)
    {
        m_cur_file_completed_size2 = lSize;
    }

    public void set_cur_file1_path(String strPath)
    {
        m_strCurrentPath1 = strPath;
    }

    public void set_cur_file2_path(String strPath)
    {
        m_strCurrentPath2 = strPath;
    }

    public void inc_total_files(Int64 lFileCount = 1)
    {
        m_total_no_files += lFileCount;
    }
}

using System.Data.SQLite;

namespace PDUManager
{
    /// <summary>
    /// SQLiteHelper.ExecuteReader 的读取包装
    /// </summary>
    public delegate object ReaderWrapper(SQLiteDataReader reader);

    /// <summary>
    /// SQLiteHelper.ExecuteRow 的行包装
    /// </summary>
    public delegate object RowWrapper(int rowNum, SQLiteDataReader reader);
}

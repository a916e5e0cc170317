/*
 * Persists devices, users, timer schedules and custom operations in a single SQLite file, PDU.db,
 * beside the executable. The constructor creates that file and its four tables on first run, and
 * every later call works on the shared _conn field. Most public methods call Open, run one command
 * and call Close, so each gets a fresh connection and leaves none open. The lower-level helpers
 * (TableExists, both ExecuteReader overloads, ExecuteRow and QueryOne) only check that _conn is
 * set, so the caller must call Open before them and Close after. Failures in the write methods are
 * logged through LogHelper and turned into return codes rather than thrown.
 */
using System.Data.SQLite;
using System.Text;
using System.IO;
using System.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PDUManager {
    public class SQLiteHelper {
        /// <summary>
        /// Full path of the database file, fixed at construction; Open always reconnects to this
        /// file.
        /// </summary>
        readonly string _dataFile;
        /// <summary>
        /// Current connection, replaced on every Open and closed by Close or CloseQuietly. It is
        /// never reset to null, so after the first Open it stays non-null even while closed.
        /// </summary>
        SQLiteConnection _conn;

        public SQLiteHelper() {
           // BaseDirectory normally ends with a separator, so the name is appended directly, e.g.
           // a base of C:\App\ gives C:\App\PDU.db.
           _dataFile= string.Format("{0}PDU.db", AppDomain.CurrentDomain.BaseDirectory);
            // Tables are created only when the file itself is missing; an existing file is used as
            // it is, with no check that the tables exist.
            if (!File.Exists(_dataFile)) {
                SQLiteConnection.CreateFile(_dataFile);
                NewTable(_dataFile);
            }
        }
   
        /// <summary>
        /// 创建数据库表
        /// </summary>
        /// <param name="dbPath"></param>
        public static void NewTable(string dbPath) {
            // Uses its own short-lived connection, separate from _conn, so it can run from the
            // constructor before Open. A newly built connection is closed, so the branch always
            // runs. The statements run in order, and any failure, such as a table that already
            // exists, throws out of the constructor.
            var sqliteConn = new SQLiteConnection("data source=" + dbPath); 
            if (sqliteConn.State != ConnectionState.Open) {
                sqliteConn.Open();
                // TDevices holds one row per device. id is the primary key, custom_id defaults to
                // -1, eight nullable sock_name columns hold per-socket names, and flag_name marks
                // a device whose names were set locally. AddDeviceInfo inserts by position, so
                // this column order must stay as it is.
                var cmd = new SQLiteCommand {
                    Connection = sqliteConn,
                    CommandText = "CREATE TABLE TDevices (id TEXT (32) NOT NULL,"
              + "ip TEXT  NOT NULL,device TEXT  NOT NULL,type TEXT  NOT NULL,"
              + "user TEXT  NOT NULL,password TEXT  NOT NULL,custom_id  INTEGER DEFAULT -1,"
              + "sock_name1 TEXT,sock_name2 TEXT,sock_name3 TEXT,sock_name4 TEXT,sock_name5 TEXT,"
              + "sock_name6 TEXT,sock_name7 TEXT,sock_name8 TEXT,flag_name  INTEGER DEFAULT (0),"
              + "PRIMARY KEY (id ASC),CONSTRAINT unique_id UNIQUE (id ASC));"
                };
                cmd.ExecuteNonQuery();
                // UserName is UNIQUE, which is what makes AddUser fail with a constraint error on
                // a duplicate name.
                cmd.CommandText = "CREATE TABLE TUser ("
                       + "id  INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,"
                       + " UserName  TEXT NOT NULL UNIQUE,passwd  TEXT NOT NULL);";
                cmd.ExecuteNonQuery();
                // TimerOper rows belong to a device through deviceid; mode and time get text
                // defaults and enable defaults to 1.
                cmd.CommandText = "CREATE TABLE TimerOper ("
              + "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,"
              + "deviceid TEXT(32) NOT NULL,sockets TEXT NOT NULL,mode  TEXT NOT NULL DEFAULT '每天',"
              + "time  TEXT NOT NULL DEFAULT '6:00',"
              + "octype  INTEGER NOT NULL DEFAULT 0,enable  INTEGER NOT NULL DEFAULT 1);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE TCustom ("
               + "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,"
               + "name TEXT(32) NOT NULL,"
               + "cmd INTEGER NOT NULL,"
               + "sockets TEXT NOT NULL);";
                cmd.ExecuteNonQuery();
                // Seeds one admin account. The stored password is the output of
                // PublicFunc.MD5Encrypt64, the same form that AddUser stores and that
                // CheckUserPassWord compares against.
                cmd.CommandText = string.Format("INSERT INTO TUSer("
                    + "UserName,passwd) VALUES('admin','{0}');",
                    PublicFunc.MD5Encrypt64("12345"));
                cmd.ExecuteNonQuery();
            }
            // Runs whether or not the branch ran, releasing the file after setup.
            sqliteConn.Close();
        }

        public void Open() {
            // Each call opens a new connection to _dataFile and stores it in _conn; pair it with
            // Close, as the public methods do.
            _conn = OpenConnection(_dataFile);
        }

        public void Close() {
            if(_conn != null) {
                // _conn keeps its reference after closing, so a later EnsureConnection check still
                // passes even though the connection is closed.
                _conn.Close();
            }
        }

        /// <summary>
        /// Same as Close but swallows any exception from closing, for cleanup paths where a second
        /// failure should not hide the first.
        /// </summary>
        public void CloseQuietly() {
            if(_conn != null) {
                try {
                    _conn.Close();
                } catch {
                }
            }
        }

        public static SQLiteConnection OpenConnection(string dataFile) {
            // ArgumentNullException treats this string as the parameter name.
            if(dataFile == null) {
                throw new ArgumentNullException("dataFile=null");
            }
            // A missing file is created empty, with none of the tables that NewTable builds; only
            // the constructor runs NewTable.
            if(!File.Exists(dataFile)) {
                SQLiteConnection.CreateFile(dataFile);
            }

            var sqliteconn = new SQLiteConnection();
            // The builder produces the connection string from the path, quoting the value if
            // needed.
            var builder = new SQLiteConnectionStringBuilder {
                DataSource = dataFile
            };
            sqliteconn.ConnectionString = builder.ToString();
            sqliteconn.Open();
            return sqliteconn;
        }

        public SQLiteConnection Connection {
            get { return _conn; }
            // Lets a caller supply its own connection; null is rejected so that EnsureConnection's
            // check stays meaningful.
            set {
                if(value == null)
                    throw new ArgumentNullException();
                _conn = value;
            }
        }

        protected void EnsureConnection() {
            // Only null is tested, not whether the connection is open.
            if(_conn == null)
                throw new Exception("SQLiteHelper.Connection=null");
        }

        public string GetDataFile() {
            return _dataFile;
        }

        /// <summary>
        /// Needs an open connection set by Open first. Counts rows in sqlite_master of type table
        /// with the given name, bound as a parameter. Table names are unique there, so the count is
        /// 0 or 1, and true means exactly one.
        /// </summary>
        public bool TableExists(string table) {
            if(table == null)
                throw new ArgumentNullException("table=null");

            EnsureConnection();

            var cmd = new SQLiteCommand(
                @"SELECT count(*) as c FROM sqlite_master WHERE type='table' AND name=@tableName ") { Connection = Connection };
            cmd.Parameters.Add(new SQLiteParameter("tableName", table));
            var reader = cmd.ExecuteReader();
            reader.Read();
            int result = reader.GetInt32(0);
            reader.Close();
            reader.Dispose();
            cmd.Dispose();

            return (result == 1);
        }


        public int ExecuteNonQuery(string sSql) {
            // Opens and closes its own connection around the command, so it must not be called
            // while a reader from ExecuteReader is still in use on _conn.
            Open();
            var _cmd = new SQLiteCommand(sSql, Connection);
            int rows = 0;
            try {
                 rows = _cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("ExecuteNonQuery", ex);
                // 出错返回 -1，与更新了 0 行区分
                rows = -1;
            } finally {
              _cmd.Dispose();
            }
            Close();

            return rows;
        } 

        /// <summary>
        /// Without a wrapper the inner overload returns the live reader, which this cast exposes;
        /// the caller must read it and close it before Close is called.
        /// </summary>
        public SQLiteDataReader ExecuteReader(string sql, SQLiteParameter[] paramArr) {
            return (SQLiteDataReader)ExecuteReader(sql, paramArr, null);
        }

        /// <summary>
        /// Needs an open connection. With a wrapper, the wrapper gets the reader positioned before
        /// the first row and its return value becomes the result. The reader and command are then
        /// closed and disposed, so the wrapper must copy out anything it needs.
        /// </summary>
        public object ExecuteReader(string sql, SQLiteParameter[] paramArr, ReaderWrapper readerWrapper) {
            if(sql == null)
                throw new ArgumentNullException("sql=null");

            EnsureConnection();

            var cmd = new SQLiteCommand(sql, Connection);
            // A null array means no parameters, which is what BuildParamArray returns for an empty
            // entity.
            if(paramArr != null) {
                foreach(var param in paramArr) {
                    cmd.Parameters.Add(param);
                }
            }

            var reader = cmd.ExecuteReader();
            object obj = null;
            if(readerWrapper != null) {
                obj = readerWrapper(reader);
            } else {
                // 无包装时返回仍打开的读取器，由调用方读取并关闭
                return reader;
            }

            reader.Close();
            reader.Dispose();
            cmd.Dispose();

            return obj;
        }

        /// <summary>
        /// Needs an open connection. Reads every row, passing each one with its zero-based index to
        /// rowWrapper, and collects the results; with no rows the list is empty, never null.
        /// </summary>
        public List<object> ExecuteRow(string sql, SQLiteParameter[] paramArr, RowWrapper rowWrapper) {
            if(sql == null) {
                throw new ArgumentNullException("sql=null");
            }

            EnsureConnection();

            var cmd = new SQLiteCommand(sql, Connection);
            if(paramArr != null) {
                foreach(var param in paramArr) {
                    cmd.Parameters.Add(param);
                }
            }

            if(rowWrapper == null) {
                // By default each row becomes a column-name-to-value dictionary, which is what
                // QueryOne casts back.
                rowWrapper = WrapRowToDictionary;
            }

            var reader = cmd.ExecuteReader();
            var list = new List<object>();
            if(reader.HasRows) {
                var rowNum = 0;
                while(reader.Read()) {
                    var row = rowWrapper(rowNum, reader);
                    list.Add(row);
                    rowNum++;
                }
            }

            reader.Close();
            reader.Dispose();
            cmd.Dispose();

            return list;
        }

        /// <summary>
        /// 行包装
        /// </summary>
        /// <param name="rowNum"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static object WrapRowToDictionary(int rowNum, SQLiteDataReader reader) {

            // Keys are the column names the reader reports and values are the raw objects, with
            // DBNull for NULL columns. Dictionary.Add throws on a repeated key, so a query
            // returning two columns with the same name, such as two id columns from a join, fails
            // here.
            var fieldCount = reader.FieldCount;
            var dao = new Dictionary<string, object>();
            for(int i = 0; i < fieldCount; i++) {
                var key = reader.GetName(i);
                var item = reader.GetValue(i);
                dao.Add(key, item);
            }
            return dao;
        }

        /// <summary>
        /// 构建paramarr
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        static SQLiteParameter[] BuildParamArray(Dictionary<string, object> entity) {
            // Each key becomes a parameter of the same name, matching the @key placeholders that
            // BuildInsert and BuildUpdate write. An empty dictionary gives null rather than an
            // empty array.
            var paramList = new List<SQLiteParameter>();
            foreach(var key in entity.Keys) {
                paramList.Add(new SQLiteParameter(key, entity[key]));
            }
            if(paramList.Count == 0) {
                return null;
            }
            return paramList.ToArray();
        }

        /// <summary>
        /// 构建插入
        /// </summary>
        /// <param name="table"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        static string BuildInsert(string table, Dictionary<string, object> entity) {
            // Builds a parameterized insert from the dictionary keys, e.g. table TCustom with keys
            // name and cmd gives "insert into TCustom (name,cmd) values(@name,@cmd) ". Keys are
            // copied into the SQL as column names, while the values go through BuildParamArray.
            var stb = new StringBuilder();
            stb.Append("insert into ").Append(table);
            stb.Append(" (");
            foreach(var key in entity.Keys) {
                stb.Append(key).Append(",");
            }
            // Drops the trailing comma. This expects at least one key, since with none it removes
            // the opening parenthesis instead.
            stb.Remove(stb.Length - 1, 1);
            stb.Append(") ");

            stb.Append("values(");
            foreach(var key in entity.Keys) {
                stb.Append("@").Append(key).Append(",");
            }
            stb.Remove(stb.Length - 1, 1);
            stb.Append(") ");

            return stb.ToString();
        }

        /// <summary>
        /// 构建更新
        /// </summary>
        /// <param name="table"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        static string BuildUpdate(string table, Dictionary<string, object> entity) {
            // Produces only the set clause, e.g. keys ip and user give "update TDevices set
            // ip=@ip,user=@user ". The trailing space lets a caller append a where clause.
            var stb = new StringBuilder();
            stb.Append("update ").Append(table).Append(" set ");
            foreach(var key in entity.Keys) {
                stb.Append(key).Append("=").Append("@").Append(key).Append(",");
            }
            stb.Remove(stb.Length - 1, 1);
            stb.Append(" ");

            return stb.ToString();
        }


        /// <summary>
        /// 查询一行
        /// </summary>
        /// <param name="table"></param>
        /// <param name="conditionCol"></param>
        /// <param name="conditionVal"></param>
        /// <returns></returns>
        public Dictionary<string, object> QueryOne(string table, string conditionCol, object conditionVal) {
            // Needs an open connection. Returns the first row as a dictionary built by
            // WrapRowToDictionary, or null when nothing matches.
            if(table == null) {
                throw new ArgumentNullException("table=null");
            }

            EnsureConnection();

            string sql = @"select * from " + table;
            if(conditionCol != null) {
                // The column name serves both as the column and as the parameter name, e.g.
                // conditionCol id gives "select * from TDevices where id=@id".
                sql += " where " + conditionCol + "=@" + conditionCol;
            }

            var list = ExecuteRow(sql,
                                  new SQLiteParameter[] {
                                      new SQLiteParameter(conditionCol, conditionVal)
                                  }, null);
            if(list.Count == 0) {
                return null;
            } else {
                return (Dictionary<string, object>)list[0];
            }
        }

 
        /// <summary>
        ///   检测用户名密码对应关系是否存在
        /// </summary>
        /// <param name="sUserName"></param>
        /// <param name="sPasswd"></param>
        /// <returns>返回值为-1--不存在，-2--查询出错，否则为用户ID</returns>
        public int  CheckUserPassWord(string sUserName, string sPasswd) {
            // Compares passwd exactly as given. AddUser stores the MD5Encrypt64 form, so callers
            // must pass the already-converted password here.
            Open();

            int count=-1;
            string agentSql = "select id from TUser where UserName =@UserName and passwd =@passwd";
            var cmd = Connection.CreateCommand();
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@UserName", sUserName);
            cmd.Parameters.AddWithValue("@passwd", sPasswd);
            try {
                var result = cmd.ExecuteReader();
                if (result.HasRows) {
                    while (result.Read()) {
                        // Only the first matching id is taken; the break leaves the loop after one
                        // row.
                        count = result.GetInt32(0);
                        break;
                    }
                }
                result.Close();
            } catch (Exception ex) {
                LogHelper.WriteLog("CheckUserPassWord", ex);
                count = -2;
            } finally {
                cmd.Dispose();
            }

            // Runs after the try, so the connection is released on both the success path and the
            // logged-failure path.
            Close();

            return count;
        }

        /// <summary>
        ///  更新密码
        /// </summary>
        /// <param name="sUserName"></param>
        /// <param name="sPasswd"></param>
        /// <param name="sPasswdNew"></param>
        public  SQLiteErrorCode UpDateUserPassWord(string sUserName, string sPasswd,string sPasswdNew) {

            // Ok is returned only when the old password matched and the update ran. A failed match
            // gives Error, an SQLite failure gives its own result code, and any other exception
            // gives the value -1 cast to SQLiteErrorCode.
            SQLiteErrorCode errorCode = SQLiteErrorCode.Ok ;

            Open();

            int  ID = -1;
            // This is the same lookup as CheckUserPassWord, so sPasswd must be in the stored form.
            // sPasswdNew is also written as given, unlike in AddUser, which converts the password
            // itself.
            string agentSql = "select id from TUser where UserName =@UserName and passwd =@passwd";
            var cmd = Connection.CreateCommand();
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@UserName", sUserName);
            cmd.Parameters.AddWithValue("@passwd", sPasswd);
            try {
                var result = cmd.ExecuteReader();
                if (result.HasRows) {
                    while (result.Read()) {
                        ID = result.GetInt32(0);
                        break;
                    }
                }
                result.Close();

                cmd.Dispose();

                // TUser ids come from AUTOINCREMENT and start at 1, so ID stays -1 only when no
                // row matched.
                if (ID > 0) {
                    cmd = Connection.CreateCommand();
                    // ID is an int read from the table and formatted into the SQL; the new
                    // password is bound as a parameter.
                    agentSql = string.Format(@"UPDATE TUser set passwd=@passwd where id={0}", ID);
                    cmd.CommandText = agentSql;
                    cmd.Parameters.AddWithValue("@passwd", sPasswdNew);
                    cmd.ExecuteNonQuery();
                } else {
                    errorCode = SQLiteErrorCode.Error;
                }

            
            } catch (SQLiteException ex) {
                errorCode = ex.ResultCode;
                LogHelper.WriteLog("UpDate User", ex);
            } catch (Exception et) {
                errorCode = (SQLiteErrorCode)(-1);
                LogHelper.WriteLog("UpDate User", et);

            } finally {
                cmd.Dispose();
            }

            Close();

            return errorCode;
        }
        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="suser"></param>
        /// <param name="sPwd"></param>
        public  SQLiteErrorCode AddUser(string suser,  string sPwd) {

            // Stays Ok unless an SQLiteException occurs; for example, a duplicate UserName breaks
            // the UNIQUE constraint and its result code is returned.
            SQLiteErrorCode errorCode = SQLiteErrorCode.Ok;

            string agentSql = "INSERT INTO TUSer(UserName,passwd) VALUES(@UserName,@passwd);";

            Open();
            var cmd = Connection.CreateCommand();
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@UserName", suser);
            // The plain password is converted here with MD5Encrypt64 before storage, so callers
            // pass it unconverted.
            cmd.Parameters.AddWithValue("@passwd", PublicFunc.MD5Encrypt64(sPwd));
            try {
                cmd.ExecuteNonQuery();
            } catch (SQLiteException ex) { 
                errorCode = ex.ResultCode;
                LogHelper.WriteLog("Add User", ex);
            } catch (Exception et) {
                LogHelper.WriteLog("Add User", et);
            } finally {
                cmd.Dispose();
            }

            Close();

            return errorCode;
        }

         /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<PDUView> GetAllDeviceInfo() {

            // Returns an empty collection, never null, when the table has no rows.
            ObservableCollection<PDUView> deviceList = new ObservableCollection<PDUView>();


            // This column order fixes the ordinal reads below: 0-5 are text fields, 6 is
            // custom_id, 7-14 are the eight socket names and 15 is flag_name.
            string agentSql = "select id,ip,device,type,user,password,custom_id, sock_name1,sock_name2,"
                + "sock_name3,sock_name4,sock_name5,"
                + "sock_name6,sock_name7,sock_name8,flag_name from TDevices ";
            Open();
            var cmd = new SQLiteCommand(agentSql, Connection);
            var result = cmd.ExecuteReader();
            if (result.HasRows) {
                while (result.Read()) {
                    // Each PDUView is created with a null argument and then filled property by
                    // property from the current row.
                    var PduItem = new PDUView(null);
                    PduItem.DeviceID = result[0].ToString();
                    PduItem.DeviceIP = result[1].ToString();
                    PduItem.DeviceName = result[2].ToString();
                    PduItem.DeviceType = result[3].ToString();
                    PduItem.DeviceUser = result[4].ToString();
                    PduItem.DevicePassWd = result[5].ToString();
                    // GetInt32 needs a non-null integer; rows written by AddDeviceInfo always
                    // supply custom_id, and flag_name is written as 0.
                    PduItem.CustomID = result.GetInt32(6);

                    // NULL socket names come back as DBNull, whose ToString gives an empty string.
                    PduItem.SkName1 = result[7].ToString();
                    PduItem.SkName2 = result[8].ToString();
                    PduItem.SkName3 = result[9].ToString();
                    PduItem.SkName4 = result[10].ToString();
                    PduItem.SkName5 = result[11].ToString();
                    PduItem.SkName6 = result[12].ToString();
                    PduItem.SkName7 = result[13].ToString();
                    PduItem.SkName8 = result[14].ToString();
                    PduItem.FlagName = result.GetInt32(15);
                    deviceList.Add(PduItem);
                }
            }
            result.Close();
            result.Dispose();
            cmd.Dispose();

            Close();

            return deviceList;
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public int AddDeviceInfo(DeviceInfo Info) {

            // Returns the number of rows inserted: 1 on success, 0 when the insert fails, for
            // example on a duplicate id, which the primary key rejects.
            Open();


            string agentSql ;
            int nRet = 0;
        
            // No column list is given, so the values map by position onto TDevices as NewTable
            // creates it: seven bound values, eight empty socket names and flag_name 0.
            agentSql = "INSERT INTO TDevices VALUES (@id,@ip,@device,@type,@user,@password,@custom_id,'','','','','','','','',0)";
         

            var cmd = Connection.CreateCommand();
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@id", Info.DeviceID);
            cmd.Parameters.AddWithValue("@ip", Info.DeviceIP);
            cmd.Parameters.AddWithValue("@device", Info.DeviceName);
            cmd.Parameters.AddWithValue("@type", Info.DeviceType);
            cmd.Parameters.AddWithValue("@user", Info.DeviceUser);
            cmd.Parameters.AddWithValue("@password", Info.DevicePassWd);
            cmd.Parameters.AddWithValue("@custom_id", Info.CustomId);
            try {
                nRet= cmd.ExecuteNonQuery();
            } catch (Exception ex) {

                LogHelper.WriteLog("AddDeviceInfo add", ex);
            } finally {
               cmd.Dispose();
            }

            Close();

            return nRet;
        }


        /// <summary>
        /// 更新设备信息，当设备重命名后，将不再根据网络获取插座名称
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public int UpDateDeviceInfo(DeviceInfo Info) {
            // Reads flag_name first to decide whether the device name may be overwritten, then
            // reuses the same command for the update.
            Open();

            string agentSql;

            var cmd = Connection.CreateCommand();
            agentSql = "select flag_name from TDevices where id=@id";
            cmd.CommandText = agentSql;
            // @id stays in the parameter collection and is reused by the update's where clause.
            cmd.Parameters.AddWithValue("@id", Info.DeviceID);
            var result = cmd.ExecuteReader();
            int nFlag = 0;
            if (result.HasRows) {
                while (result.Read()) {
                    // id is the primary key, so at most one row is read. With no matching row
                    // nFlag stays 0, and the update then affects no rows.
                    nFlag = result.GetInt32(0);
                }
            }
            result.Close();
            result.Dispose();

            // flag_name 0 means the name was never set locally, so the stored name follows Info;
            // any other value keeps the stored name.
            if (nFlag == 0) {
                agentSql = "Update TDevices set ip=@ip,device=@device,type=@type,user=@user,password=@password where id=@id";
                // Added only on this branch because the other statement has no @device
                // placeholder.
                cmd.Parameters.AddWithValue("@device", Info.DeviceName);
            } else {
                agentSql = "Update TDevices set ip=@ip,type=@type,user=@user,password=@password where id=@id";

            }
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@ip", Info.DeviceIP);
            cmd.Parameters.AddWithValue("@type", Info.DeviceType);
            cmd.Parameters.AddWithValue("@user", Info.DeviceUser);
            cmd.Parameters.AddWithValue("@password", Info.DevicePassWd);
          
            int rowAffect = 0;
            try {
                // Returns 1 when the device exists, and 0 when it does not or the update fails.
                rowAffect = cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("UpDateDeviceInfo", ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return rowAffect;
        }

        /// <summary>
        /// 更新插座名称
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="sockName"></param>
        /// <param name="sockNo"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public int  UpDateSockName(string deviceID, string sockName, int sockNo,int flag=0) {
            Open();
            string agentSql;

            var cmd = Connection.CreateCommand();
            // sockNo becomes part of the column name, so only 1 through 8 match sock_name1 to
            // sock_name8; any other value makes the statement fail, which is logged and gives 0.
            // flag is written along with the name, e.g. sockNo 3 and flag 1 give "set
            // sock_name3=@sockName ,flag_name=1".
            agentSql = string.Format("Update TDevices set sock_name{0}=@sockName ,flag_name={1} where id=@id",
                            sockNo, flag);
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@sockName", sockName);
            cmd.Parameters.AddWithValue("@id", deviceID);
            int rowAffect = 0;
            try {
                rowAffect= cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("UpDateSockName", ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return rowAffect;
        }


        /// <summary>
        /// 更新设备名称
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="deviceName"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public int UpDateDeviceName(string deviceID, string deviceName, int flag = 0) {
            Open();
            string agentSql;

            var cmd = Connection.CreateCommand();
            // A nonzero flag written here makes UpDateDeviceInfo stop overwriting the device
            // column afterwards.
            agentSql = string.Format("Update TDevices set device=@device ,flag_name={0} where id=@id",
                            flag);
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@device", deviceName);
            cmd.Parameters.AddWithValue("@id", deviceID);
            int rowAffect = 0;
            try {
                rowAffect = cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("UpDateDeviceName", ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return rowAffect;
        }


        /// <summary>
        /// 获取插座自定名称
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="sockNo">为0表示无 1-8表示插座</param>
        /// <returns></returns>
        public  string GetSockName(int deviceID,int sockNo) {

            string sockName="";
            // Both values are formatted into the SQL. sockNo picks the column as in
            // UpDateSockName, and the number is quoted so that it is compared against the text id.
            string agentSql = string.Format("select sock_name{0} from TDevices where id='{1}'", sockNo,deviceID);
            Open();
            var cmd = new SQLiteCommand(agentSql, Connection);
            var result = cmd.ExecuteReader();
            if (result.HasRows) {
                while (result.Read()) {
                    // Returns the value from the last matching row, or the empty string when none
                    // matches; a NULL name also becomes the empty string.
                    sockName = result[0].ToString();
                }
            }
            result.Close();
            result.Dispose();
            cmd.Dispose();

            Close();

            return sockName;
        }
        /// <summary>
        /// 更新自定义操作
        /// </summary>
        /// <param name="nId"></param>
        /// <returns></returns>
        public int UpDateDeviceCustomInfo( int nId) {

            Open();

            string agentSql;
            int nRet = 0;

            // The statement has no where clause, so every row in TDevices gets custom_id nId and
            // the return value is the number of devices.
            agentSql = string.Format("Update TDevices set custom_id={0}",nId);

            var cmd = Connection.CreateCommand();
            cmd.CommandText = agentSql;

            try {
                nRet = cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("UpDateDeviceCustomInfo", ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return nRet;
        }
        /// <summary>
        /// 添加定时开启关闭计划
        /// </summary>
        /// <param name="Info"></param>
        /// <param name="DeviceId"></param>
        /// <returns></returns>
        public int AddTimerInfo(TimerOperateInfo Info, string DeviceId) {

            Open();

            string agentSql;
            int nRet = 0;

            // Octype and IsEnable are formatted into the SQL text, while the text fields are bound
            // as parameters; the new row's id is assigned by AUTOINCREMENT.
            agentSql = string.Format("INSERT INTO TimerOper(deviceid,sockets,mode,time,octype,enable) VALUES (@deviceid,@sockets,@mode,@time,{0},{1})",
                Info.Octype,Info.IsEnable);

            var cmd = Connection.CreateCommand();
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@deviceid", DeviceId);
            cmd.Parameters.AddWithValue("@sockets", Info.Socks);
            cmd.Parameters.AddWithValue("@mode", Info.Mode);
            cmd.Parameters.AddWithValue("@time", Info.Time);

            try {
                nRet = cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("AddTimerInfo Add",ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return nRet;
        }

        /// <summary>
        /// 获取所有定时操作计划
        /// </summary>
        public ObservableCollection<TimerOperateInfo> GetAllTimerInfo(string DeviceID) {

           // Only timers for DeviceID are returned; an empty collection means there are none.
           ObservableCollection<TimerOperateInfo> timerList = new ObservableCollection<TimerOperateInfo>();


            string agentSql = "SELECT id,sockets,mode,time,octype,enable from TimerOper where deviceid = @deviceid ";
            Open();
            var cmd = new SQLiteCommand(agentSql, Connection);
            cmd.Parameters.AddWithValue("@deviceid", DeviceID);
            var result = cmd.ExecuteReader();
            if (result.HasRows) {
                // SNo is a 1-based display number assigned in read order and not stored. SID
                // carries the real row id that UpDateTimerInfo and DeleteTimerInfo match on.
                int index=1;
                while (result.Read()) {
                    TimerOperateInfo TimerItem = new TimerOperateInfo();
                    TimerItem.SID = result[0].ToString();
                    TimerItem.SNo = (index++).ToString();
                    TimerItem.Socks = result[1].ToString();
                    TimerItem.Mode = result[2].ToString();
                    TimerItem.Time = result[3].ToString();
                    TimerItem.Octype = result.GetInt32(4);
                    TimerItem.IsEnable = result.GetInt32(5);
                    timerList.Add(TimerItem);
                }
            }
            result.Close();
            result.Dispose();
            cmd.Dispose();

            Close();

            return timerList;
        }
        /// <summary>
        /// 更新定时计划
        /// </summary>
        /// <param name="Info"></param>
        /// <param name="DeviceId"></param>
        /// <returns></returns>
        public int UpDateTimerInfo( TimerOperateInfo Info, string DeviceId) {
            Open();

            string agentSql;

            var cmd = Connection.CreateCommand();


            // Matching on both id and deviceid means a timer is changed only when it belongs to
            // DeviceId; otherwise 0 rows are affected.
            agentSql = string.Format("Update TimerOper set sockets=@sockets,mode=@mode,time=@time,octype={0},enable={1} where id=@id and deviceid = @deviceid",
                Info.Octype,Info.IsEnable);
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@sockets", Info.Socks);
            cmd.Parameters.AddWithValue("@mode", Info.Mode);
            cmd.Parameters.AddWithValue("@time", Info.Time);
            cmd.Parameters.AddWithValue("@id", Info.SID);
            cmd.Parameters.AddWithValue("@deviceid", DeviceId);
            int rowAffect = 0;
            try {
                rowAffect = cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("UpDateTimerInfo", ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return rowAffect;

        }

        /// <summary>
        /// 删除定时操作
        /// </summary>
        /// <param name="Info"></param>
        /// <param name="DeviceId"></param>
        /// <returns></returns>
        public int DeleteTimerInfo(TimerOperateInfo Info, string DeviceId) {
            Open();
            string agentSql;

            var cmd = Connection.CreateCommand();
            // Uses the same id-plus-deviceid match as UpDateTimerInfo; returns 0 when nothing
            // matched or the delete failed.
            agentSql = "Delete From TimerOper where id=@id and deviceid = @deviceid";
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@id", Info.SID);
            cmd.Parameters.AddWithValue("@deviceid", DeviceId);
            int rowAffect = 0;
            try {
                rowAffect= cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("DeleteTimerInfo", ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return rowAffect;

        }

        /// <summary>
        /// 增加自定义操作
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public int AddCustomOper(CustomOper Info) {
            Open();
            string agentSql;
            int nRet = 0;
            // Cmd is formatted in as a number, while name and sockets are bound. Returns 1 on
            // success and 0 on failure.
            agentSql = string.Format("INSERT INTO TCustom(name,cmd,sockets) VALUES (@name,{0},@sockets)",
                Info.Cmd);
            var cmd = Connection.CreateCommand();
            cmd.CommandText = agentSql;
            cmd.Parameters.AddWithValue("@name", Info.Name);
            cmd.Parameters.AddWithValue("@sockets", Info.Socks);
            try {
                nRet = cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("AddCustomOper Add",ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return nRet;
        }

        /// <summary>
        /// 删除自定义操作
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public int DeleteCustomOper(CustomOper Info) {
            Open();
            string agentSql;

            var cmd = Connection.CreateCommand();
            // Deletes by the row id, which GetAllCustomOper and GetCustomOper put into ID; No
            // plays no part.
            agentSql = string.Format("Delete From TCustom where id={0}",Info.ID);
            cmd.CommandText = agentSql;
            int rowAffect = 0;
            try {
                rowAffect = cmd.ExecuteNonQuery();
            } catch (Exception ex) {
                LogHelper.WriteLog("DeleteCustomOper", ex);
            } finally {
                cmd.Dispose();
            }

            Close();

            return rowAffect;

        }
        /// <summary>
        /// 获取所有自定义操作
        /// </summary>
        public ObservableCollection<CustomOper> GetAllCustomOper() {

            // No is a 1-based position in read order, assigned here and not stored in TCustom.
            ObservableCollection<CustomOper> OperList = new ObservableCollection<CustomOper>();


            string agentSql = "SELECT id,name,cmd,sockets from TCustom";
            Open();
            var cmd = new SQLiteCommand(agentSql, Connection);
            var result = cmd.ExecuteReader();
            if (result.HasRows) {
                int index = 1;
                while (result.Read()) {
                    CustomOper CustomItem = new CustomOper();
                    CustomItem.ID = result.GetInt32(0);
                    CustomItem.No = index++;
                    CustomItem.Name = result[1].ToString();
                    CustomItem.Cmd =result.GetInt32(2);
                    CustomItem.Socks = result[3].ToString();
                    OperList.Add(CustomItem);
                }
            }
            result.Close();
            result.Dispose();
            cmd.Dispose();

            Close();  
            return OperList;
        }

        /// <summary>
        /// 获取某一自定义操作
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public CustomOper GetCustomOper(string sName) {
            CustomOper cusRet=null;

            // name is not unique in TCustom, so several rows can match.
            string agentSql = "SELECT id,name,cmd,sockets from TCustom where name =@name";
            Open();
            var cmd = new SQLiteCommand(agentSql, Connection);
            cmd.Parameters.AddWithValue("@name", sName);
            var result = cmd.ExecuteReader();
            if (result.HasRows) {
                int index = 1;
                // Each matching row replaces cusRet, so the last one read is returned, with No
                // equal to the number of matches; the result is null when none match.
                while (result.Read()) {
                    cusRet = new CustomOper();
                    cusRet.ID = result.GetInt32(0);
                    cusRet.No = index++;
                    cusRet.Name = result[1].ToString();
                    cusRet.Cmd = result.GetInt32(2);
                    cusRet.Socks = result[3].ToString();
                }
            }
            result.Close();
            result.Dispose();
            cmd.Dispose();

            Close();
            return cusRet;
        }
    }
}

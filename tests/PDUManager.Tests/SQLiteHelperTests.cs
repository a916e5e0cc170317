/*
 * Tests SQLiteHelper against the real PDU.db in the base directory. The constructor removes that
 * file before every test, so each new SQLiteHelper starts from a freshly created database with
 * only the default admin user. Tests must not run in parallel because they share the file.
 * ReadDevice opens and closes the helper around raw row reads.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using PDUManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDUManager.Tests
{
    /// <summary>
    /// SQLiteHelper keeps PDU.db in the base directory: each test starts from a fresh file.
    /// </summary>
    public class SQLiteHelperTests
    {
        public SQLiteHelperTests()
        {
            // Pooled connections can keep PDU.db open, and on Windows an open file cannot be
            // deleted. File.Delete does nothing when the file is absent.
            SQLiteConnection.ClearAllPools();
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "PDU.db");
        }

        [Fact]
        public void FirstStartCreatesDatabaseWithAdmin()
        {
            SQLiteHelper helper = new SQLiteHelper();

            Assert.True(File.Exists(helper.GetDataFile()));
            // The seeded admin has password "12345". A match returns a positive value and a wrong
            // hash returns -1.
            Assert.True(helper.CheckUserPassWord("admin", PublicFunc.MD5Encrypt64("12345")) > 0);
            Assert.Equal(-1, helper.CheckUserPassWord("admin", PublicFunc.MD5Encrypt64("54321")));

            // the reader without a wrapper comes back open, for the caller to read
            helper.Open();
            // Open is called first, and the reader is closed before helper.Close, the same order
            // ReadDevice keeps.
            SQLiteDataReader reader = helper.ExecuteReader("select UserName from TUser", null);
            Assert.True(reader.Read());
            Assert.Equal("admin", reader.GetString(0));
            reader.Close();
            helper.Close();
        }

        [Fact]
        public void AddUserSignsInAndRefusesSameName()
        {
            SQLiteHelper helper = new SQLiteHelper();

            // AddUser takes the plain password, as the later check with MD5Encrypt64("abc") shows.
            // A repeated name returns Constraint.
            Assert.Equal(SQLiteErrorCode.Ok, helper.AddUser("zhang", "abc"));
            Assert.True(helper.CheckUserPassWord("zhang", PublicFunc.MD5Encrypt64("abc")) > 0);
            Assert.Equal(SQLiteErrorCode.Constraint, helper.AddUser("zhang", "other"));
        }

        [Fact]
        public void ChangePasswordNeedsTheOldOne()
        {
            SQLiteHelper helper = new SQLiteHelper();
            string oldPwd = PublicFunc.MD5Encrypt64("12345");
            string newPwd = PublicFunc.MD5Encrypt64("67890");

            // The second argument is the current password, so swapping the two fails with Error
            // and changes nothing.
            Assert.Equal(SQLiteErrorCode.Error, helper.UpDateUserPassWord("admin", newPwd, oldPwd));
            Assert.Equal(SQLiteErrorCode.Ok, helper.UpDateUserPassWord("admin", oldPwd, newPwd));
            Assert.True(helper.CheckUserPassWord("admin", newPwd) > 0);
            Assert.Equal(-1, helper.CheckUserPassWord("admin", oldPwd));
            // the reads above must leave PDU.db writable
            Assert.Equal(1, helper.AddDeviceInfo(new DeviceInfo { DeviceID = "1001", DeviceIP = "IP:10.0.0.5",
                DeviceName = "PDU-A", DeviceType = "PDU8", DeviceUser = "admin", DevicePassWd = "pw" }));
            Assert.Equal("PDU-A", ReadDevice(helper, "1001")["device"]);
        }

        [Fact]
        public void SchedulesAreKeptPerDevice()
        {
            SQLiteHelper helper = new SQLiteHelper();
            // Schedules are stored under a device id. Mode holds "每天" or comma-joined weekday
            // names, and Octype is left at its default on the first entry.
            helper.AddTimerInfo(new TimerOperateInfo { Socks = "1,3", Mode = "每天", Time = "06:00" }, "A1");
            helper.AddTimerInfo(new TimerOperateInfo { Socks = "2", Mode = "星期一,星期五", Time = "18:30", Octype = 1 }, "A1");
            helper.AddTimerInfo(new TimerOperateInfo { Socks = "8", Mode = "每天", Time = "07:00" }, "B2");

            var list = helper.GetAllTimerInfo("A1");
            // Only A1's two entries come back, in insertion order.
            Assert.Equal(new[] { "1,3", "2" }, list.Select(t => t.Socks));
            Assert.Equal("星期一,星期五", list[1].Mode);
            Assert.Equal(1, list[1].Octype);
            Assert.Single(helper.GetAllTimerInfo("B2"));

            TimerOperateInfo first = list[0];
            first.Time = "08:15";
            first.IsEnable = 1;
            // The update reports one changed row.
            Assert.Equal(1, helper.UpDateTimerInfo(first, "A1"));
            // another device's id does not reach this schedule
            Assert.Equal(0, helper.DeleteTimerInfo(first, "B2"));

            list = helper.GetAllTimerInfo("A1");
            Assert.Equal("08:15", list[0].Time);
            // IsEnable = 1 reads back with State "禁用" (disabled).
            Assert.Equal("禁用", list[0].State);

            Assert.Equal(1, helper.DeleteTimerInfo(list[1], "A1"));
            Assert.Single(helper.GetAllTimerInfo("A1"));
            Assert.Single(helper.GetAllTimerInfo("B2"));
        }

        [Fact]
        public void DeviceRecordsFollowLoginsUntilRenamedLocally()
        {
            SQLiteHelper helper = new SQLiteHelper();
            DeviceInfo info = new DeviceInfo { DeviceID = "1001", DeviceIP = "IP:10.0.0.5", DeviceName = "PDU-A",
                DeviceType = "PDU8", DeviceUser = "admin", DevicePassWd = "pw" };
            Assert.Equal(1, helper.AddDeviceInfo(info));
            // A second add with the same id inserts nothing and returns 0.
            Assert.Equal(0, helper.AddDeviceInfo(info));

            Dictionary<string, object> row = ReadDevice(helper, "1001");
            Assert.Equal("IP:10.0.0.5", row["ip"]);
            Assert.Equal("PDU-A", row["device"]);
            // SQLite integers come back as long, hence -1L.
            Assert.Equal(-1L, row["custom_id"]);

            info.DeviceName = "PDU-B";
            info.DeviceIP = "IP:10.0.0.6";
            // The name reported by a login replaces the stored one while no local name is set.
            helper.UpDateDeviceInfo(info);
            Assert.Equal("PDU-B", ReadDevice(helper, "1001")["device"]);

            helper.UpDateDeviceName("1001", "机房一", 1);
            info.DeviceName = "PDU-C";
            // After UpDateDeviceName, logins still update the IP but keep the local name.
            helper.UpDateDeviceInfo(info);
            row = ReadDevice(helper, "1001");
            Assert.Equal("机房一", row["device"]);
            Assert.Equal("IP:10.0.0.6", row["ip"]);

            helper.UpDateSockName("1001", "服务器", 3, 1);
            Assert.Equal("服务器", helper.GetSockName(1001, 3));
            // An outlet without a stored name gives an empty string, not null.
            Assert.Equal("", helper.GetSockName(1001, 4));
        }

        [Fact]
        public void CustomOperationsAreListedFoundAndDeleted()
        {
            SQLiteHelper helper = new SQLiteHelper();
            helper.AddCustomOper(new CustomOper { Name = "上电", Cmd = 1, Socks = "1,3,8" });
            helper.AddCustomOper(new CustomOper { Name = "断电", Cmd = 0, Socks = "2" });

            var list = helper.GetAllCustomOper();
            Assert.Equal(new[] { "上电", "断电" }, list.Select(c => c.Name));
            // No is assigned 1, 2 in insertion order.
            Assert.Equal(new[] { 1, 2 }, list.Select(c => c.No));

            CustomOper oper = helper.GetCustomOper("上电");
            Assert.Equal(1, oper.Cmd);
            // Outlets 1, 3 and 8 give the asserted 133, which equals 1 + 4 + 128.
            Assert.Equal(133, oper.GetSockCmd());
            // An unknown name gives null.
            Assert.Null(helper.GetCustomOper("没有"));

            Assert.Equal(1, helper.DeleteCustomOper(list[1]));
            Assert.Null(helper.GetCustomOper("断电"));
            Assert.Single(helper.GetAllCustomOper());
        }

        [Fact]
        public void CheckValueIsByteSumModulo256()
        {
            Assert.Equal(136, PublicFunc.getCode("PVC_get"));
        }

        private static Dictionary<string, object> ReadDevice(SQLiteHelper helper, string id)
        {
            helper.Open();
            try
            {
                // Returns the TDevices row with id = 1001 as a column-name dictionary such as ip,
                // device and custom_id.
                return helper.QueryOne("TDevices", "id", id);
            }
            finally
            {
                // The helper is closed even if the query throws, so the next test's cleanup can
                // delete the file.
                helper.Close();
            }
        }
    }
}

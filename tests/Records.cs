using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace LantaRex.Tests
{
    // NLog for the tests: Info and above go to memory, where the log text can be read; Debug and
    // Trace are off.
    public class LogFixture
    {
        public static readonly MemoryTarget Memory = new MemoryTarget("memory") { Layout = "${message}", MaxLogsCount = 500 };

        public LogFixture()
        {
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Info, LogLevel.Fatal, Memory);
            LogManager.Configuration = config;
        }
    }

    // One collection: the tests share file names and tables, so they run one at a time.
    [CollectionDefinition("LantaRex")]
    public class LantaRexCollection : ICollectionFixture<LogFixture> { }

    // The record classes share one public surface; these reach it by name.
    static class Records
    {
        public static TheoryData<string> All => new TheoryData<string>(
            "ComputerItem", "ComputerList", "PersonItem", "PhoneItem", "PhoneList", "FloorItem");

        public static Type TypeOf(string name) => typeof(IdLibrary).Assembly.GetType("LantaRex." + name, true);

        // The public method of that name taking that many arguments (its overloads differ in count);
        // a Type as target calls a static method.
        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo method = type.GetMethods().Single(m => m.Name == name
                && m.IsStatic == target is Type && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static object Sample(string name) => Call(TypeOf(name), "BuildSample", Guid.NewGuid().ToString(), 1);

        public static object New(string name, params object[] args) => Activator.CreateInstance(TypeOf(name), args);

        public static string Get(object record, string property) => (string)record.GetType().GetProperty(property).GetValue(record);

        public static void Set(object record, string property, string value) => record.GetType().GetProperty(property).SetValue(record, value);

        // The record's full description (children included), its lines in order so that child
        // rows read back in another order still compare equal.
        public static string Text(object record) =>
            string.Join("\n", ((string)Call(record, "LogitToString", LogLevel.Info, "", "text:")).Split('\n').Order());

        public static SqlConnection Open() =>
            IdLibrary.OpenDbConnection(null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
    }
}

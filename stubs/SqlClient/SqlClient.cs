// 替身：SQL Server 的 System.Data.SqlClient，只含 DBHelper 调用的成员。
// 每条语句交给 Mono 自带的 SQLite 提供程序 Mono.Data.Sqlite 执行；编译进 DBControl（替代 System.Data 中的同名类型）。
using System.Data.Common;
using System.IO;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal static readonly DbProviderFactory factory = DbProviderFactories.GetFactory("Mono.Data.Sqlite");

        private DbConnection connection;

        /// <summary>
        /// 连接字符串中的 Data Source 为 SQLite 数据库文件，相对路径取自应用程序根目录
        /// </summary>
        public SqlConnection(string connection_string)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connection_string;
            // Only the Data Source key is read and every other key in the connection string is
            // dropped, unlike SqlClient, which uses keys such as Initial Catalog and User ID to
            // reach a server.
            string data_source = builder.ContainsKey("Data Source") ? builder["Data Source"].ToString() : "";
            connection = factory.CreateConnection();
            connection.ConnectionString = "Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, data_source) + ";FailIfMissing=True";
        }

        public SqlCommand CreateCommand()
        {
            return new SqlCommand(connection.CreateCommand());
        }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class SqlCommand : IDisposable
    {
        internal DbCommand command;

        private SqlParameterCollection parameters;

        internal SqlCommand(DbCommand command)
        {
            this.command = command;
            parameters = new SqlParameterCollection(command);
        }

        public string CommandText
        {
            // This stub only lets CommandText be written, while SqlClient's CommandText can also
            // be read.
            set { command.CommandText = value; }
        }

        public SqlParameterCollection Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// 整数按 SQL Server 的 INT、COUNT(*) 返回 Int32
        /// </summary>
        public object ExecuteScalar()
        {
            object result = command.ExecuteScalar();
            return result is long ? (object)Convert.ToInt32(result) : result;
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public class SqlParameter
    {
        internal string parameter_name;

        internal object value;

        public SqlParameter(string parameter_name, object value)
        {
            this.parameter_name = parameter_name;
            this.value = value;
        }
    }

    public class SqlParameterCollection
    {
        private DbCommand command;

        internal SqlParameterCollection(DbCommand command)
        {
            this.command = command;
        }

        /// <summary>
        /// Returns nothing in this stub, unlike SqlClient, whose AddWithValue returns the added
        /// SqlParameter.
        /// </summary>
        public void AddWithValue(string parameter_name, object value)
        {
            Add(new SqlParameter(parameter_name, value));
        }

        public void AddRange(SqlParameter[] values)
        {
            foreach (SqlParameter value in values)
            {
                Add(value);
            }
        }

        public void Clear()
        {
            command.Parameters.Clear();
        }

        /// <summary>
        /// 参数名可不带“@”；时间按“yyyy-MM-dd HH:mm:ss.fff”保存，与按该格式字符串比较时相等
        /// </summary>
        private void Add(SqlParameter sql_parameter)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = sql_parameter.parameter_name.StartsWith("@") ? sql_parameter.parameter_name : "@" + sql_parameter.parameter_name;
            parameter.Value = sql_parameter.value is DateTime ? ((DateTime)sql_parameter.value).ToString("yyyy-MM-dd HH:mm:ss.fff") : sql_parameter.value;
            command.Parameters.Add(parameter);
        }
    }

    public class SqlDataAdapter
    {
        private SqlCommand select_command;

        public SqlDataAdapter(SqlCommand select_command)
        {
            this.select_command = select_command;
        }

        public int Fill(DataTable data_table)
        {
            DbDataAdapter adapter = SqlConnection.factory.CreateDataAdapter();
            adapter.SelectCommand = select_command.command;
            return adapter.Fill(data_table);
        }
    }
}

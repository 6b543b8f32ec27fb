// Stand-in for Oracle's ODP.NET client (Oracle.DataAccess.Client), which no package registry serves
// and which needs an Oracle server that can't be had here. It holds only the members that
// UpgradeTool's OracleDBUtility calls and executes nothing: Open and Close only move State, and
// ExecuteNonQuery returns 0. On a machine with Oracle's client, reference the real
// Oracle.DataAccess.dll instead of this project.
using System.Data;

namespace Oracle.DataAccess.Client
{
    public class OracleConnection
    {
        public OracleConnection(string connectionString)
        {
        }

        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        public void Open()
        {
            State = ConnectionState.Open;
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }
    }

    public class OracleCommand
    {
        public OracleCommand(string commandText, OracleConnection connection)
        {
        }

        public int ExecuteNonQuery()
        {
            return 0;
        }
    }
}

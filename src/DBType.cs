/*
 * Lists the two database kinds a product can use, SqlServer as 0 and Oracle as 1.
 */
namespace UpgradeTool
{
    /// <summary>
    /// 数据库类型，数值即产品连接信息中键"1"的值
    /// </summary>
    public enum DBType
    {
        SqlServer = 0,
        Oracle = 1
    }
}

namespace UpgradeTool
{
    /// <summary>
    /// 配置文件节点的操作信息
    /// </summary>
    public class OperateData
    {
        /// <summary>
        /// 是否已处理：N 未处理，Y 已处理
        /// </summary>
        public string Tag { get; set; }

        public OperateType Type { get; set; }

        public bool IsXmlNode { get; set; }

        public string NewNodeName { get; set; }

        public string ConditionInnerXml { get; set; }
    }
}

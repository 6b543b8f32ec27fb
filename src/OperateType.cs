/*
 * Names the ways a configuration node can be added, updated or deleted, relative to the node its
 * XPath condition matches.
 */
namespace UpgradeTool
{
    /// <summary>
    /// 配置文件节点的操作类型
    /// </summary>
    public enum OperateType
    {
        append,
        appendChild,
        appendParent,
        insertBefore,
        insertBeforeParent,
        insertAfter,
        insertAfterParent,
        update,
        updateAppend,
        updateAfter,
        delete
    }
}

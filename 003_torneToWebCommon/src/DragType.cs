namespace torneTo.Web.Common
{
    public enum DragType
    {
        /// <summary>
        /// None is 1, not 0, so default(DragType) names no member.
        /// </summary>
        None = 1,

        OrderChange = 2,

        AddChild = 3,

        AddChildAndOrderChange = 4
    }
}

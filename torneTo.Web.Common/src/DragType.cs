/*
 * Kinds of drag action and drop target; numbering starts at 1, so default 0 matches no member.
 */
namespace torneTo.Web.Common
{
    public enum DragType
    {
        None = 1,

        OrderChange = 2,

        AddChild = 3,

        AddChildAndOrderChange = 4,

        SECTION = 5,

        WORKITEM = 6,

        SECTIONBEFORE = 7,

        SECTIONAFTER = 8,

        INSIDE = 9,

        BEFORE = 10
    }
}

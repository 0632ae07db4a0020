/*
 * Which fields a baseline merge covers; numbering from 1 leaves 0 unnamed.
 */
namespace torneTo.Web.Common
{
    public enum MergeBaselinesFieldTypes
    {
        TitleAndDescription = 1,
        AllRichTextFields = 2
    }
}

namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;

    /// <summary>How a change travels along a link between version packages; values combine.</summary>
    [Flags]
    public enum RevPropagationType
    {
        Current = 0,
        Direct = 1,
        Create = 2,
        Delete = 4,
        Insert = 8,
        Add = 16,
        SmartSwitchSwap = 32,
        VariantCreateReplace = 64,
        InstanceCreated = 128,
        Live = 256,
        SingleCommit = 512,
        Manual = 1024,
        SourceNodeDeleted = 2048
    }
}

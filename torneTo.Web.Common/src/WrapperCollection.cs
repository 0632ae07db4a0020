namespace torneTo.Web.Common
{
    using System.Collections.Generic;

    /// <summary>A list handed across the layers, built over the items it wraps.</summary>
    public class WrapperCollection<T> : List<T>
    {
        public WrapperCollection()
        {
        }

        public WrapperCollection(IEnumerable<T> items)
            : base(items ?? new T[0])
        {
        }
    }
}

namespace torneTo.Web.Common
{
    /// <summary>A page of data with the count of all its rows, as a grid reads it.</summary>
    public class Wrap<TData, TTotal>
    {
        public Wrap(TData data, TTotal total)
        {
            Data = data;
            Total = total;
        }

        public TData Data { get; private set; }

        public TTotal Total { get; private set; }
    }
}

namespace torneTo.BAL
{
    public partial class Constants
    {
        /// <summary>
        /// Default time-zone offset of the service operations that take one.
        /// </summary>
        public const float ZERO = 0;
    }
}

namespace RenriTra
{
    class Program
    {
        /// <summary>
        /// Empty entry point; all the work is done by the post classes.
        /// </summary>
        static void Main(string[] args)
        {

        }
    }
}

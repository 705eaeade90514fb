namespace ElviRio
{
    /// <summary>
    /// One output of the report; Form1 calls Open, Print and Close in turn.
    /// </summary>
    public interface IDispl
    {
        void Open();
        void Print();
        void Close();
    }
}

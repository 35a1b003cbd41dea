namespace Braribex.Luceo
{
    /// <summary>
    /// A BI log writer: StartLog opens a record in a category, AddData adds fields to it and
    /// EndLog sends it.
    /// </summary>
    public interface IBIHandler
    {
        bool Init(int version, string path);
        void SetEnvironment(string env);
        void StartLog(string category);
        void AddData(string key, int value);
        void AddData(string key, long value);
        void AddData(string key, bool value);
        void AddData(string key, double value);
        void AddData(string key, string value);
        void EndLog();
        void Flush();
        void FlushAll();
        void DeInit();
    }
}

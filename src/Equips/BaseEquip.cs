namespace Zenrolor.Equips
{
    public abstract class BaseEquip
    {
        public string Name { get; set; }
        public Main Main { get; set; }
        public abstract bool Open();
        /// <summary>
        /// Read names its block with a string, which the database driver takes as a query.
        /// </summary>
        public abstract bool Read(string block, int start, int len, out object[] buff);
        public abstract bool Write(int block, int start, object[] buff);
        public abstract void Close();
    }
}

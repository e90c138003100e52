/*
 * Holds a start and end index pair, with start defaulting to 0 and end to 50.
 */
namespace Core.Elements
{
    public class InvListElementsIndex
    {
        private int start;
        public int Start { get { return this.start; } set { this.start = value; } }
        private int end = 50;
        public int End { get { return this.end; } set { this.end = value; } }

        public InvListElementsIndex()
        {
        }
    }
}

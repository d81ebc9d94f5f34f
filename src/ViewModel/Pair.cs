namespace BelneLia.SLM.SLMCommute.ViewModel
{
    /// <summary>
    /// A value read from an XML element.
    /// </summary>
    public class Pair<T>
    {
        public Pair(T header)
        {
            Header = header;
        }

        public T Header { get; set; }
    }

    /// <summary>
    /// A value read from an XML element, with the child elements under it.
    /// </summary>
    public class Pair<T1, T2>
    {
        public Pair(T1 header, T2 children)
        {
            Header = header;
            Children = children;
        }

        public T1 Header { get; set; }

        public T2 Children { get; set; }
    }
}

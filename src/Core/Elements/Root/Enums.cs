namespace Core.Elements
{
    /// <summary>
    /// Members are numbered 0 to 3 in order, so inserting or reordering changes their numeric
    /// values.
    /// </summary>
    public enum DataListType
    {
        /// <summary>
        /// The main receive data list
        /// </summary>
        ReceiveDataList,
        /// <summary>
        /// The list when based off a Purchase Order (PO)
        /// </summary>
        ReceivePODataList,
        /// <summary>
        /// The list when based off a No Purchase Order (NO PO)
        /// </summary>
        ReceiveNoPODataList,
        /// <summary>
        /// Pick data list for the Pick and Pack function
        /// </summary>
        PickDataList
    }
}

namespace Core.Classes
{
    /// <summary>
    /// Aka Carousel View Contnets
    /// Used for Pick/Pack and Receive/PutAway for determining which commands to execute
    /// </summary>
    public enum CarouselContentType
    {
        /// <summary>
        /// Values 0 and 1 follow member order; appending new members keeps the existing numbers.
        /// </summary>
        ReceiveWOPO,
        EasyLocationMove,
    }

}

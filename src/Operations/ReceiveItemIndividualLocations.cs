using System;

namespace Core
{
    /// <summary>
    /// One entry per assigned slot, so entries are told apart by Index rather than LocationId.
    /// </summary>
    public class ReceiveItemIndividualLocations
    {
        public int LocationId { get; set; }
        public int Index { get; set; } // using index because the same location can be assigned more than once

        public ReceiveItemIndividualLocations()
        {
        }
    }
}

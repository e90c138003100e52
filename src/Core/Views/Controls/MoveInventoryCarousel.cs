/*
 * Pairs a MoveInventoryModel, fixed at construction and exposed read-only, with a freely settable
 * Type.
 */
using Core.Data;

namespace Core.Views
{
    public class MoveInventoryCarouselObject
    {
        private MoveInventoryModel model;

        public Type Type { get; set; }

        public MoveInventoryModel Model { get => model; }

        public MoveInventoryCarouselObject(ref MoveInventoryModel model)
        {
            this.model = model;
        }
    }
}

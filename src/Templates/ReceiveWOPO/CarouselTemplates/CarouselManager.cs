/*
 * Chooses the carousel view template for each step of a multi-step flow, either receiving without
 * a purchase order or moving inventory. The constructor fixes the content type and builds that
 * flow's three templates once. OnSelectTemplate casts each item to that flow's carousel object and
 * returns a template by the object's Type.
 */
using Core.Views;
using System;

namespace Core.Classes
{
    public class CarouselManager : DataTemplateSelector
    {
        /// <summary>
        /// These are created once per selector, so every call returns the same instance for a given
        /// step.
        /// </summary>
        private DataTemplate template1, template2, template3;
        private CarouselContentType contentType;

        public CarouselManager(CarouselContentType contentType)
        {
            this.contentType = contentType;

            // Content types other than the two handled here leave all three templates null.
            switch (contentType)
            {
                case CarouselContentType.ReceiveWOPO:
                    {
                        template1 = new DataTemplate(typeof(Templates.ReceiveWOPO.GeneralTemplate));
                        template2 = new DataTemplate(typeof(Templates.ReceiveWOPO.ItemTemplate));
                        template3 = new DataTemplate(typeof(Templates.ReceiveWOPO.ConfirmTemplate));
                        break;
                    }
                case CarouselContentType.EasyLocationMove:
                    {
                        template1 = new DataTemplate(typeof(Templates.MoveInventory.OriginTemplate));
                        template2 = new DataTemplate(typeof(Templates.MoveInventory.StockTemplate));
                        template3 = new DataTemplate(typeof(Templates.MoveInventory.ConfirmTemplate));
                        break;
                    }
            }
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (contentType)
            {
                case CarouselContentType.ReceiveWOPO:
                    {
                        // Items must be ReceiveWOPOCarouselObject for this content type. Any other
                        // object makes the cast throw.
                        ReceiveWOPOCarouselObject carouselObject = (ReceiveWOPOCarouselObject)item;
                        var type = carouselObject.Type;
                        if (type == typeof(Templates.ReceiveWOPO.GeneralTemplate))
                        {
                            return template1;
                        }
                        else if (type == typeof(Templates.ReceiveWOPO.ItemTemplate))
                        {
                            return template2;
                        }
                        else
                        {
                            // Any Type other than the general or item template gets the confirm
                            // template.
                            return template3;
                        }
                    }
                case CarouselContentType.EasyLocationMove:
                    {
                        MoveInventoryCarouselObject carouselObject = (MoveInventoryCarouselObject)item;
                        var type = carouselObject.Type;
                        if(type == typeof(Templates.MoveInventory.OriginTemplate))
                        {
                            return template1;
                        }
                        else if (type == typeof(Templates.MoveInventory.StockTemplate))
                        {
                            return template2;
                        }
                        else
                        {
                            return template3;
                        }
                    }
                // Content types without a case get a new empty DataTemplate on every call.
                default:
                    {
                        return new DataTemplate();
                    }
            }
        }
    }
}

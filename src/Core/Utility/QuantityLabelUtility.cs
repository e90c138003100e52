/*
 * Formats quantities for item card labels and shifts each label's left margin so numbers of
 * different widths line up. QtyLabelAdjustment turns a quantity into text and sets the margin,
 * calling SetThicknessOfQtyLabelUnderTenThousandBeforeComplete for small values.
 * AdjustQtyLabelAfterPicking picks margins from the picked quantity. CheckIfItemHasOneLocation
 * counts allocation rows for one item on the open pick pages.
 */
using CommunityToolkit.Maui.Alerts;
using Core.Data;
using Core.Elements;
using Core.Rest;
using Core.Views;
using System;

namespace Core.Classes
{
    public static class QuantityLabelUtility
    {
        
        /// <summary>
        /// Quantities in [0, 1000) are returned as qty.ToString(), for example 999.5 gives "999.5".
        /// Quantities from 1000 up are shown in thousands, cut down to a whole number, followed by
        /// "K+". For example 12345 gives "12K+" and 2500000 gives "2500K+". Negative quantities,
        /// and quantities too large for any tested power, return "-".
        /// </summary>
        public static string QtyLabelAdjustment(ItemCardLabel QtyLabel, double qty)
        {
            string[] powerOfTen = new string[]
            {
                "1e0", "1e1", "1e2", "1e3", "1e4", "1e5", "1e6", "1e7", "1e8", "1e9",
                "1e10", "1e11", "1e12", "1e13", "1e14", "1e15", "1e16", "1e17"
            };

            // The loop stops one short of the array's end, so the largest power tested is 1e16.
            // Quantities of 1e19 or more therefore fall through to "-".
            for (int factor = 0; factor < powerOfTen.Length - 1; factor++)
            {
                double baseNumber = -1;
                try
                {
                    baseNumber = double.Parse(powerOfTen[factor]);
                }
                catch (Exception)
                {

                }
                
                double digit2 = qty / baseNumber;

                // Powers 1, 10 and 100 test whether qty/base is in [0, 10). In practice the first
                // pass already catches every value under 10, and the next two passes extend that
                // to values under 1000.
                if (baseNumber != -1 && factor < 3)
                {
                    if (digit2 < 10 && digit2 >= 0)
                    {
                        SetThicknessOfQtyLabelUnderTenThousandBeforeComplete(QtyLabel, qty);

                        return qty.ToString();
                    }
                }

                else if (baseNumber != -1 && baseNumber > 2)
                {
                    // From 1000 up, a quantity matches the first power where qty/base is in [1,
                    // 1000). Every match gives the same thousands text, so the power only decides
                    // whether a value matches at all.
                    if (digit2 < 1000 && digit2 >= 1)
                    {
                        double value = Math.Truncate(qty / 1000);
                        
                        QtyLabel.Margin = new Thickness(10, 0, 0, 0);
                        
                        return value + "K+";
                    }
                    
                }
            }

            // Reached for negative quantities and for very large ones.
            return "-";
        }

        /// <summary>
        /// Sets the left margin by magnitude: under 10 gives 35, under 100 gives 30, and anything
        /// else gives 20. Negative values count as under 10.
        /// </summary>
        public static void SetThicknessOfQtyLabelUnderTenThousandBeforeComplete(ItemCardLabel QtyLabel, double value)
        {
            if (value < 10)
            {
                QtyLabel.Margin = new Thickness(35, 0, 0, 0);
            }
            else if (value < 100)
            {
                QtyLabel.Margin = new Thickness(30, 0, 0, 0);
            }
            else if (value < 1000)
            {
                QtyLabel.Margin = new Thickness(20, 0, 0, 0);
            }
            else
            {
                QtyLabel.Margin= new Thickness(20, 0, 0, 0);
            }
        }

        /// <summary>
        /// The checks run in order, so each band starts where the one before it ended. [10,100)
        /// gives 20, or 18 when qty is at least 100. [100,1000) gives 10, or 8 when qty is at least
        /// 1000. [1000,100000) gives 0, or -5 when qty is at least 100000. [100000,1000000) gives
        /// -10.
        /// </summary>
        public static void AdjustQtyLabelAfterPicking(ItemCardLabel QtyLabel, double pickQty, double qty)
        {
            if (pickQty < 100 && pickQty >= 10)
            {
                QtyLabel.Margin = new Thickness(20, 0, 0, 0);
                if (qty >= 100)
                {
                    QtyLabel.Margin = new Thickness(18, 0, 0, 0);
                }
                return;

            }
            else if (pickQty < 1000 && pickQty >= 10)
            {
                QtyLabel.Margin = new Thickness(10, 0, 0, 0);
                if (qty >= 1000)
                {
                    QtyLabel.Margin = new Thickness(8, 0, 0, 0);
                }
                return;
            }
            else if (pickQty < 100000 && pickQty >= 10)
            {
                QtyLabel.Margin = new Thickness(0, 0, 0, 0);
                if (qty >= 100000)
                {
                    QtyLabel.Margin = new Thickness(-5, 0, 0, 0);
                }
                return;
            }
            else if (pickQty < 1000000 && pickQty >= 10)
            {
                QtyLabel.Margin = new Thickness(-10, 0, 0, 0);
                return;
            }
            else
            {
                // A picked quantity under 10 or at least 1,000,000 falls back to the margin for
                // the total quantity.
                SetThicknessOfQtyLabelUnderTenThousandBeforeComplete(QtyLabel, qty);
            }
        }

        /// <summary>
        /// Counts rows in the static pick page list whose item master id matches the given
        /// allocation. If both arguments are given, the customer order wins. If neither is given,
        /// it returns 0.
        /// </summary>
        public static int CheckIfItemHasOneLocation(CustomerOrderItemAllocation customerOrderItemAllocation = null, TransferOrderItemAllocation transferOrderItemAllocation = null)
        {
            int count = 0;

            if (customerOrderItemAllocation != null)
            {
                foreach (CustomerOrderItemAllocation item in PickCOPage.CustomerOrderItemList._Items)
                {
                    if (item.ItemMaster.IMasterId == customerOrderItemAllocation.ItemMaster.IMasterId)
                    {
                        count++;
                    }
                }
            }
            else if(transferOrderItemAllocation != null)
            {
                foreach (TransferOrderItemAllocation item in PickTOPage.TransferOrderItemList._Items)
                {
                    if (item.ItemMaster.IMasterId == transferOrderItemAllocation.ItemMaster.IMasterId)
                    {
                        count++;
                    }
                }
            }
            

            return count;
        }

    }
}

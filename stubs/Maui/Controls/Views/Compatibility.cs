// Stand-in for Microsoft.Maui.Controls.Compatibility: the old RelativeLayout (children placed by constraints)
// and its Constraint; nothing is measured, so the constraints are kept on the children and not applied.
namespace Microsoft.Maui.Controls.Compatibility
{
    /// <summary>
    /// This stub offers only constant constraints. MAUI's Compatibility Constraint also has
    /// RelativeToParent, RelativeToView and FromExpression.
    /// </summary>
    public sealed class Constraint
    {
        Constraint(double value) { Value = value; }
        internal double Value { get; }
        public static Constraint Constant(double size) => new(size);
    }

    public class RelativeLayout : Layout
    {
        public static readonly BindableProperty XConstraintProperty = BindableProperty.CreateAttached("XConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty YConstraintProperty = BindableProperty.CreateAttached("YConstraint", typeof(Constraint), typeof(RelativeLayout), null);

        public RelativeLayout() { Children = new RelativeChildren(this); }

        public new RelativeChildren Children { get; }

        public sealed class RelativeChildren : IEnumerable<IView>
        {
            readonly RelativeLayout owner;
            internal RelativeChildren(RelativeLayout owner) { this.owner = owner; }

            public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null)
            {
                view.SetValue(XConstraintProperty, xConstraint);
                view.SetValue(YConstraintProperty, yConstraint);
                owner.Add(view);
            }

            public IEnumerator<IView> GetEnumerator() => owner.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}

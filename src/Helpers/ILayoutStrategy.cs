using System.Windows;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// Call Calculate first. GetPosition, GetIndex and ResultSize report the last calculated
    /// layout, indexed like sizes.
    /// </summary>
    public interface ILayoutStrategy
    {
        #region Methods

        // Allows to calculate the layout, given the maximum size of the panel and the list of item's dimensions.
        void Calculate(Size availableSize, Size[] sizes);

        // Returns an item's position.
        Rect GetPosition(int index);

        // Returns the index of the item at the given position.
        int GetIndex(Point position);

        #endregion Methods

        #region Properties

        // The panel's calculated size.
        Size ResultSize { get; }

        #endregion Properties
    }
}

using System.Windows.Controls;

namespace IXVONO.Black
{
    /// <summary>
    /// A content page the host shows inside one of its grids; Setup hands it that grid.
    /// </summary>
    public interface IBlackContent
    {
        void Setup(Grid contentGrid);
    }
}

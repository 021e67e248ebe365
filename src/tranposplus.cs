/*
 * Partial class deriving from BLL.BllDisposable that declares just an empty parameterless
 * constructor.
 */
namespace tranpluspos
{
    public partial class tranposplus: BLL.BllDisposable
    {
        public tranposplus()
        {

        }
    }
}

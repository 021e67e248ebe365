namespace BLL
{
    /// <summary>
    /// Base class of the business-logic classes such as tranpluspos.tranposplus.
    /// </summary>
    public class BllDisposable
    {
        public BllDisposable()
        {

        }
    }
}

/*
 * A mutable pair whose two public fields are set by the constructor.
 */
namespace EditorTools
{
    /// <summary>
    /// 两个值的组合
    /// </summary>
    public class t_obj<A, B>
    {
        public A o1;
        public B o2;

        public t_obj(A o1, B o2)
        {
            this.o1 = o1;
            this.o2 = o2;
        }
    }
}

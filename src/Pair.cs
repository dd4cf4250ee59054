/// <summary>
/// Mutable pair whose fields are changed in place through shared references.
/// </summary>
class Pair<T1,T2> {
    public T1 t1;
    public T2 t2;

    public Pair(T1 t1, T2 t2) {
        this.t1 = t1;
        this.t2 = t2;
    }
}

/*
 * Base for a scroll-snap page, whose virtual hooks do nothing until a subclass overrides them.
 */
using Jalbelio.Base;

public class HorizontalScrollSnapPage : LanmeLia
{
    public int pageNumber;
    
    public virtual void Init(int newPageNumber) { }
    public virtual void Clear(int newPageNumber) { }
    public virtual void Release() { }
    public virtual void FillWithDataIfNotLoaded(int newPageNumber) { }
}

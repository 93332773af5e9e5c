using Xunit;

// The transfer and search enumerators walk their input and folder queues through CArchiveList.
public class CArchiveListTests
{
    /// <summary>
    /// A single get pass over two items, then the call once nothing is left.
    /// </summary>
    [Fact]
    public void GetReturnsItemsInOrderThenZero()
    {
        CArchiveList list = new CArchiveList();
        list.add(@"C:\a");
        list.add(@"C:\b");
        string item = string.Empty;

        Assert.Equal(1, list.get(ref item));
        Assert.Equal(@"C:\a", item);
        Assert.Equal(1, list.get(ref item));
        Assert.Equal(@"C:\b", item);
        // Past the last item get returns 0 and leaves the ref argument holding the previous value,
        // so callers must test the return value, not the string.
        Assert.Equal(0, list.get(ref item));
        Assert.Equal(@"C:\b", item);
    }

    [Fact]
    public void ItemsAddedWhileIteratingAreReachedAndRewindStartsOver()
    {
        CArchiveList queue = new CArchiveList();
        queue.add("first");
        string item = string.Empty;
        queue.get(ref item);
        // Added after the cursor reached the end, yet returned next: a queue can grow while it is
        // walked.
        queue.add("queued later");

        Assert.Equal(1, queue.get(ref item));
        Assert.Equal("queued later", item);

        queue.goto_beginning();
        Assert.Equal(1, queue.get(ref item));
        Assert.Equal("first", item);
    }

    [Fact]
    public void ClearListEmptiesAndRewinds()
    {
        CArchiveList list = new CArchiveList();
        list.add("x");
        string item = string.Empty;
        list.get(ref item);

        // clear_list also rewinds, so the first item added afterwards is the next one returned.
        list.clear_list();
        list.add("y");

        Assert.Equal(1, list.get(ref item));
        Assert.Equal("y", item);
    }
}

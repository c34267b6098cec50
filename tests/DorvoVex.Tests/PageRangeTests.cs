/*
 * Checks that 페이지범위.풀기 expands page text against a count of 10, turns backward ranges around,
 * fills open ends and drops pieces that don't parse or exceed the count.
 */
using DorvoVex.Services;
using Xunit;

namespace DorvoVex.Tests;

public class PageRangeTests
{
    [Fact]
    public void 범위_뒤집힘_열린끝_쓰레기조각()
    {
        Assert.Equal(new[] { 1, 2, 3, 7 }, 페이지범위.풀기("1-3, x, 7", 10));
        Assert.Equal(new[] { 2, 3, 4, 5 }, 페이지범위.풀기("5-2", 10));
        Assert.Equal(new[] { 8, 9, 10 }, 페이지범위.풀기("8-", 10));
        Assert.Equal(new[] { 1, 2 }, 페이지범위.풀기("-2", 10));
        Assert.Empty(페이지범위.풀기("-, a-b, 11", 10));
    }
}

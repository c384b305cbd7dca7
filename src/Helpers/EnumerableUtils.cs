/*
 * Adds short-named LINQ-style extension methods: eager iteration that returns its input, lazy
 * aliases for Select and Where, joining to strings, running an action on a first or only element
 * while ignoring its absence, and 1-based paging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ExchangeCloudConnector.Helpers
{
  public static class EnumerableUtils
  {
    // To Perform an Action

    public static IEnumerable<TSource> Each<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
    {
      // Runs over the whole sequence before returning and hands back the same source, so a lazy
      // source is enumerated again by whoever consumes the result.
      foreach (var item in source) action(item);
      return source;
    }

    public static IEnumerable<TSource> Each<TSource>(this IEnumerable<TSource> source, Action<TSource, Int32> action)
    {
      var index = 0;
      // The index starts at 0 and rises by one per item.
      foreach (var item in source) action(item, index++);
      return source;
    }

    // To Map or Iterate.

    public static IEnumerable<TResult> Map<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
    {
      // Lazy: nothing is evaluated until the result is enumerated.
      return source.Select(selector);
    }

    public static IEnumerable<TResult> Map<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Int32, TResult> selector)
    {
      return source.Select(selector);
    }

    // For filter

    public static IEnumerable<TSource> Grep<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
    {
      return source.Where(predicate);
    }

    public static IEnumerable<TSource> Grep<TSource>(this IEnumerable<TSource> source, Func<TSource, Int32, Boolean> predicate)
    {
      return source.Where(predicate);
    }

    // String representations

    public static string ToStringWith<TSource>(this IEnumerable<TSource> source, string separator = "")
    {
      // string.Join calls ToString on each element; the default separator runs the items together.
      return string.Join(separator, source);
    }

    public static string ToStringLines<TSource>(this IEnumerable<TSource> source)
    {
      return source.ToStringWith("\n");
    }

    public static void WithFirst<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
    {
      try
      {
        // On an empty sequence First throws InvalidOperationException and the action is skipped;
        // an InvalidOperationException thrown by the action itself is swallowed the same way.
        action(source.First());
      }
      catch (InvalidOperationException)
      {
        //ignore
      }
    }

    public static void WithSingle<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
    {
	  	try
      {
        // The action runs only when there is exactly one element; zero or several make Single
        // throw, which is ignored.
        action(source.Single());
      }
      catch (InvalidOperationException)
      {
        //ignore
      }
    }

    public static IEnumerable<TSource> Paginate<TSource>(this IEnumerable<TSource> source, int pageNumber, int pageSize)
    {
      // Pages are 1-based: page 3 with size 10 skips 20 and takes items 21 to 30.
      return source.Skip(pageSize*(pageNumber - 1)).Take(pageSize);
    }

    public static IQueryable<TSource> Paginate<TSource>(this IQueryable<TSource> source, int pageNumber, int pageSize)
    {
      // Same arithmetic, left to the query provider to translate.
      return source.Skip(pageSize*(pageNumber - 1)).Take(pageSize);
    }
  }
}

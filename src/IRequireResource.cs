/*
 * Contract for types that report the chapter resources a list of actions needs.
 */
using System.Collections.Generic;

public interface IRequireResource {
  List<ChapterResource> GetRequiredResource(List<ActionList> ActionList);
}

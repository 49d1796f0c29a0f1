/*
 * Scrap kinds; Scrap's constructor sets value and cost for each.
 */
namespace RoboRancher {
  public enum SType {
    Plain,
    Gold,
  }
}

using System.Collections.Generic;

/// <summary>
/// Cheapest paths to one goal over the hex grid. cost(p, d) is the price of the step from p to
/// p+d along a MapCtrl.D direction, and 0 means the step cannot be taken. The constructor runs
/// Dijkstra backwards from the goal, so every point that can reach the goal gets its cost to it
/// and Move works from any of them. Callers' costs are 0 for any step off the map, which keeps the
/// search finite.
/// </summary>
public class Pathfinder {
	Point goal;
	System.Func<Point, Point, int> cost;
	Dictionary<Point, int> dist = new Dictionary<Point, int>();

	/// <summary>
	/// start is not needed for the search, which covers every point that can reach goal.
	/// </summary>
	public Pathfinder(Point start, Point goal, System.Func<Point, Point, int> cost) {
		this.goal = goal;
		this.cost = cost;

		// Costs are small positive ints, so points wait in one bucket per distance. A point can be
		// queued again with a lower distance; the stale entry is skipped when its bucket comes up.
		List<List<Point>> buckets = new List<List<Point>>();
		buckets.Add(new List<Point>());
		buckets[0].Add(goal);
		dist[goal] = 0;
		for (int c = 0; c < buckets.Count; c++) {
			foreach (Point v in buckets[c]) {
				if (dist[v] != c)
					continue;
				// q reaches v by the step q -> q+d = v, so dist[q] is at most cost(q, d) + dist[v].
				foreach (Point d in MapCtrl.D) {
					Point q = v - d;
					int w = cost(q, d);
					if (w <= 0)
						continue;
					int old;
					if (dist.TryGetValue(q, out old) && old <= c + w)
						continue;
					dist[q] = c + w;
					while (buckets.Count <= c + w)
						buckets.Add(new List<Point>());
					buckets[c + w].Add(q);
				}
			}
		}
	}

	/// <summary>
	/// Moves p one step along its cheapest path to the goal and returns that path's total cost from
	/// the old p. Returns 0 and leaves p alone when there is no path or p is the goal. Each step goes
	/// to a point strictly closer to the goal, so repeated calls always end.
	/// </summary>
	public int Move(ref Point p) {
		int here;
		if (p == goal || !dist.TryGetValue(p, out here))
			return 0;
		int best = 0;
		Point next = p;
		foreach (Point d in MapCtrl.D) {
			int w = cost(p, d), rest;
			if (w > 0 && dist.TryGetValue(p + d, out rest) && rest < here
					&& (best == 0 || w + rest < best)) {
				best = w + rest;
				next = p + d;
			}
		}
		p = next;
		return best;
	}
}

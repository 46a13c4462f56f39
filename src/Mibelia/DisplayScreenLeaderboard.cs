/*
 * Three seconds after start, or again whenever reloadScores is ticked, blanks every name and score
 * label and, if the network is connected, requests this location's scores. The callback fills the
 * first three rows with the highest scores, taking them from the monthly listing when
 * monthlyScores is set.
 */
using System.Collections;
using System.Collections.Generic;
using PriteFen;
using System.Linq;
using UnityEngine;
using TMPro;

namespace Mibelia
{
	public class DisplayScreenLeaderboard : MonoBehaviour
	{
		public List<TextMeshProUGUI> names;
		public List<TextMeshProUGUI> scores;
		public bool reloadScores = false;

		private void Start()
		{
			StartCoroutine(LoadScoresDelayed(3.0f));
		}

		private void Update()
		{
			if (reloadScores)
			{
				reloadScores = false;
				StartCoroutine(LoadScoresDelayed(0f));
			}
		}

		private IEnumerator LoadScoresDelayed(float delay)
		{
			yield return new WaitForSecondsRealtime(delay);

			foreach (TextMeshProUGUI t in names)
			{
				t.text = "";
			}
			foreach (TextMeshProUGUI t in scores)
			{
				t.text = "";
			}

			if (Network.instance != null && Network.IsConnected)
			{
				Network.instance.GetScoresForLocationId(MibevikData.locationId, PopulateScoreListWithQuery);
			}
		}

		public void PopulateScoreListWithQuery(QueryResponse query)
		{
			//Check data for errors first
			if (query != null && query.errors != null && query.errors.Length > 0)
			{
				foreach (QueryError e in query.errors)
				{
					if (e.message != null)
					{
						Debug.LogError("ERROR: " + e.message);
					}
				}
			}

			if (query == null || query.data == null)
			{
				Debug.LogError("No Leaderboard query reply received");
				return;
			}

			var locationScores = query.data.topScores;
			// In monthly mode, a reply without a monthly listing stops here and topScores is
			// ignored.
			if (MibevikData.Instance.monthlyScores)
			{
				QueryResponse response = Network.GetMonthlyScoresFromResponse(query);
				if (response.data != null && response.data.scores != null)
				{
					locationScores = response.data.scores;
				}
				else
				{
					Debug.LogError("No monthly score listing found");
					return;
				}
			}
			else
			{
				if (locationScores == null)
				{
					Debug.LogError("No score listing found");
					return;
				}
			}

			// An ascending sort followed by Reverse puts the highest first; e.g. scores 5, 9, 7
			// become 9, 7, 5.
			List<LocationScore> l = locationScores.OrderBy(ls => ls.score).ToList();
			l.Reverse();

			// Only three rows are filled, so names and scores each need at least three labels;
			// with fewer results the remaining rows stay blank from the earlier clear.
			for (int i = 0; i < 3; i++)
			{
				if (i >= l.Count)
				{
					return;
				}
				names[i].text = l[i].user.displayName;
				scores[i].text = l[i].score + "";
			}
		}
	}
}

/*
 * Holds one lazily created, process-wide list of Quest objects. The first read of Instance builds
 * the manager and its empty list, AddQuest appends quests, and ResetQuests calls Reset on each
 * quest.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Mibelia
{
    public class QuestManager
    {
        private static  QuestManager instance;
        private  List<Quest> quests;
        /// <summary>
        /// The private constructor forces all access through Instance.
        /// </summary>
        private QuestManager() { }
        public static QuestManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new QuestManager();
                    instance.quests = new List<Quest>();
                }
                return instance;
            }
        }



        public void CheckQuestStatus(ScoreController score)
        {
            foreach (Quest q in quests)
            {
            }
        }


        public void ResetQuests()
        {
            foreach (Quest q in quests)
            {
                q.Reset();
            }
        }

        public void AddQuest(Quest q)
        {
            quests.Add(q);
        }
    }
}

/*
 * Keeps an in-memory history of at most 30 clipboard entries, shared through one lazily created
 * instance. UpdateClipboard is the main entry point. If the newest entry by time has the same
 * hash, only that entry's time is refreshed. Otherwise a new entry is appended with the next
 * numeric ID, or, once the cap is reached, the oldest unfrozen entry is overwritten in place.
 * Helpers re-sort the shared list in place, some by time and one by ID, so its order after a call
 * depends on which sort ran last. IDs are decimal strings read back with int.Parse.
 */
using PrinoRix.Model;
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;

namespace PrinoRix.Handlers
{
    /// <summary>
    /// Clipboard list handler.
    /// </summary>
    class ClipboardListHandler
    {
        //只存放30条数据
        public readonly List<ClipboardItem> clipboardList = new List<ClipboardItem>();

        /// <summary>
        /// Created on the first GetInstance call; every later call returns the same object.
        /// </summary>
        private static ClipboardListHandler mInstance;
        /// <summary>
        /// Cap on stored entries; at this count a new item replaces an existing entry instead of
        /// being appended.
        /// </summary>
        private const int MaxCount = 30;

        public static ClipboardListHandler GetInstance()
        {
            return mInstance ?? (mInstance = new ClipboardListHandler());
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void ClearList()
        {
            if (clipboardList.Count > 0)
            {
                clipboardList.Clear();
            }
        }

        /// <summary>
        /// Updates the clipboard.
        /// </summary>
        /// <returns><c>true</c>, if clipboard was updated, <c>false</c> otherwise.</returns>
        /// <param name="item">Item.</param>
        public bool UpdateClipboard(ClipboardItem item)
        {
            //如果是一样的Hash，那么只修改时间
            //如果ID是当前插入的新的最大ID,且插入总记录数没有达到MaxCount则插入数据
            if (item == null)
            {
                // A null item is only logged; the list is not touched.
                LogUtil.Logger.Info("UpdateClipboard error, item is null.");
                return false;
            }
            bool ret = false;

            string lastID;

            // Only the newest entry by time is compared, so a hash equal to an older entry's is
            // stored as a new item. This call also leaves the list sorted by time.
            if (IsSameWithLatestTimeItem(item.Hash, out lastID))
            {
                // The incoming item takes the existing ID, so the caller sees which entry was
                // refreshed.
                item.Id = lastID;
                ret = UpdateTime(lastID, item.Time);
            }
            else
            {
                // Sorting by ID puts the highest ID last, which the append branch below relies on.
                // It replaces the time order left by the check above.
                SortClipboardListByID();
                if (clipboardList.Count >= MaxCount)
                {
                    // GetEarliestId sorts by time again and picks the oldest entry that is not
                    // frozen. Update then copies the new fields onto it. Example: with IDs 1 to 30
                    // where the oldest unfrozen entry is ID 7, the item becomes "7".
                    item.Id = GetEarliestId().ToString();
                    ret = Update(item);
                }
                else
                {
                    if (clipboardList.Count > 0)
                    {
                        // Next ID is the highest one plus one. Example: IDs "1", "2", "5" give
                        // "6", so IDs freed by Delete are not reused here.
                        item.Id = (int.Parse(clipboardList[clipboardList.Count - 1].Id) + 1).ToString();
                    }
                    else
                    {
                        // The first entry in an empty list gets "1".
                        item.Id = "1";
                    }
                    clipboardList.Add(item);

                }
            }
            // The append branch leaves ret false, so true reports only a time refresh or an
            // in-place replacement.
            return ret;
        }

        /// <summary>
        /// Delete the specified id.
        /// </summary>
        /// <returns>The delete.</returns>
        /// <param name="id">Identifier.</param>
        public bool Delete(string id)
        {
            bool ret = false;

            // Ordinal string match on ID; only the first matching entry is removed, and false
            // means no entry had that ID.
            if (clipboardList.Exists(t => t.Id.Equals(id)))
            {
                ClipboardItem item = clipboardList.Find(t => t.Id.Equals(id));
                clipboardList.Remove(item);
                ret = true;
            }
            return ret;

        }

        /// <summary>
        /// Sorts the list by time.
        /// </summary>
        public void SortClipboardListByTime()
        {
            if (clipboardList.Count > 1)
            {
                // Entries with equal times compare as equal and have no stable order.
                clipboardList.Sort((a, b) => a.Time.CompareTo(b.Time));
            }
        }

        /// <summary>
        /// Sorts the list by ID.
        /// </summary>
        private void SortClipboardListByID()
        {
            if (clipboardList.Count > 1)
            {
                // Numeric comparison, so "10" sorts after "9" rather than after "1" as a string
                // sort would place it.
                clipboardList.Sort((a, b) => int.Parse(a.Id).CompareTo(int.Parse(b.Id)));
            }
        }

        /// <summary>
        /// Updates the frozen status.
        /// </summary>
        /// <returns><c>true</c>, if frozen status was updated, <c>false</c> otherwise.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="status">If set to <c>true</c> status.</param>
        public bool UpdateFrozenStatus(string id, bool status)
        {
            bool ret = false;
            try
            {
                if (clipboardList.Exists(t => t.Id.Equals(id)))
                {
                    ClipboardItem item = clipboardList.Find(t => t.Id.Equals(id));
                    // Frozen entries are skipped by GetEarliestId, so they are not overwritten
                    // when the list is full.
                    item.FrozenStatus = status;
                    ret = true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Update database got exception, message:" + e.Message);

            }
            return ret;
        }



        /// <summary>
        /// Resets the frozen status.
        /// </summary>
        public void ResetFrozenStatus()
        {
            try
            {
                // Clears every freeze flag, making all entries candidates for replacement again.
                clipboardList.ForEach(item => item.FrozenStatus = false);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("ResetFrozenStatus got exception, message:" + e.Message);
            }
        }

        /// <summary>
        /// Updates the time.
        /// </summary>
        /// <returns><c>true</c>, if time was updated, <c>false</c> otherwise.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="time">Time.</param>
        private bool UpdateTime(string id, long time)
        {
            bool ret = false;
            try
            {
                if (clipboardList.Exists(t => t.Id.Equals(id)))
                {
                    ClipboardItem item = clipboardList.Find(t => t.Id.Equals(id));
                    // Called by UpdateClipboard when the incoming hash matches the newest entry;
                    // only the time changes.
                    item.Time = time;
                    ret = true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Update database got exception, message:" + e.Message);

            }
            return ret;
        }

        /// <summary>
        /// Update the specified item.
        /// </summary>
        /// <returns>The update.</returns>
        /// <param name="item">Item.</param>
        public bool Update(ClipboardItem item)
        {
            bool ret = false;
            try
            {
                // The entry is found by item.Id, and its fields are copied onto it rather than
                // swapping objects, so its place in the list stays the same. Returns false when no
                // entry has that ID.
                if (clipboardList.Exists(t => t.Id.Equals(item.Id)))
                {
                    ClipboardItem tempItem = clipboardList.Find(t => t.Id.Equals(item.Id));
                    tempItem.Time = item.Time;
                    tempItem.Id = item.Id;
                    tempItem.Type = item.Type;
                    tempItem.Content = item.Content;
                    tempItem.AbstractInfo = item.AbstractInfo;
                    tempItem.Hash = item.Hash;
                    tempItem.FrozenStatus = item.FrozenStatus;

                    ret = true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Update database got exception, message:" + e.Message);

            }
            return ret;

        }

        /// <summary>
        /// Determines whether this instance is same with latest time item the specified hash id.
        /// </summary>
        /// <returns><c>true</c> if this instance is same with latest time item the specified hash id; otherwise, <c>false</c>.</returns>
        /// <param name="hash">hash.The hash SHA256 id.</param>
        private bool IsSameWithLatestTimeItem(string hash, out string id)
        {
            bool ret = false;
            // With an empty list, id stays empty and the result is false, so UpdateClipboard takes
            // the insert path.
            id = string.Empty;
            try
            {
                SortClipboardListByTime();

                if (clipboardList.Count > 0)
                {
                    var index = clipboardList.Count - 1;
                    id = clipboardList[index].Id;
                    // After the ascending time sort, the last index holds the most recent entry.
                    ret = clipboardList[index].Hash.Equals(hash);

                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("IsSameWithLatestTimeItem got exception, message:" + e.Message);
            }
            return ret;
        }

        private int GetEarliestId()
        {
            // Returned when the list is empty.
            int ret = 1;
            try
            {
                SortClipboardListByTime();

                if (clipboardList.Count > 0)
                {
                    int i = 0;
                    // Walks from the oldest entry and stops at the first unfrozen one. Example: if
                    // the two oldest are frozen, i ends at 2.
                    for (; i < clipboardList.Count; i++)
                    {
                        if (!clipboardList[i].FrozenStatus)
                            break;
                    }

                    ret = int.Parse(clipboardList[i].Id);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GetEarliestId got exception, message:" + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Returns the ID of the most recent entry by time, or 1 for an empty list. The list is
        /// left sorted by time.
        /// </summary>
        public int GetLatestId()
        {
            int ret = 1;
            try
            {
                SortClipboardListByTime();

                if (clipboardList.Count > 0)
                {
                    ret = int.Parse(clipboardList[clipboardList.Count - 1].Id);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GetEarliestId got exception, message:" + e.Message);
            }
            return ret;
        }
    }
}

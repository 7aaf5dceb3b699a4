/*
 * Queues friend-related requests locally and sends them to the cloud as two chained flows. The
 * hearts flow, started by RequestRelatedFriends, runs share invites, then ignored friends, then
 * friend removal, then heart sending; the permits flow, started by RequestPermits, runs friend
 * removal, then permit requests. Each step calls the cloud only when its queue is non-empty and
 * otherwise moves straight on, and each success handler updates the model, clears its queue and
 * chains to the next step. Each flow ends by dispatching RelatedFriendsResponsed or
 * PermitsResponsed, whose handlers clear a waiting flag and schedule CompletedAll once neither
 * flow is waiting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;

public class DelayedRequestController : Module
{
	public class RequestRelatedFriends : MessageBase
    { }

	public class RelatedFriendsResponsed : MessageBase
	{
        public bool RespondHearts;
    }

	public class RequestPermits : MessageBase
    { }

	public class PermitsResponsed : MessageBase
	{
		public bool RequestSucceeded;
		public List<string> NotSendList;
	}

	public class CompletedAll : MessageBase
    { }

	public enum NextType
	{
		Hearts,
		Permits
	}

    /// <summary>
    /// Read-only views over sendHearts, requestPermits and bee_ShareIds, created in OnRegistered;
    /// they are null until then and afterwards show later additions to and clears of the underlying
    /// lists.
    /// </summary>
    private ReadOnlyCollection<Person> relatedHearts;
    private ReadOnlyCollection<Person> permits;

	private ReadOnlyCollection<string> shares;

	/// <summary>
	/// Ids queued by AddFriend; these and the other queues are cleared only after a successful
	/// cloud response, so a failed flow leaves them queued for the next request.
	/// </summary>
	private List<string> ignoreIds = new List<string>();

	private List<string> removeIds = new List<string>();

	private List<Person> sendHearts = new List<Person>();

	private List<Person> requestPermits = new List<Person>();

	private List<string> bee_ShareIds = new List<string>();

	/// <summary>
	/// Set when a flow starts and cleared by the matching Responsed handler on success or failure;
	/// IsCompleted reads both flags.
	/// </summary>
	private bool relatedHeartsWaiting;

    private bool permitsWaiting;

	public ReadOnlyCollection<Person> RelatedHearts
	{
		get
		{
			return this.relatedHearts;
		}
	}

	public ReadOnlyCollection<Person> Permits
	{
		get
		{
			return this.permits;
		}
	}

	public ReadOnlyCollection<string> Shares
	{
		get
		{
			return this.shares;
		}
	}

	public override void OnRegistered()
	{
		base.OnRegistered();

        this.relatedHearts = sendHearts.AsReadOnly();
        this.permits = requestPermits.AsReadOnly();
		this.shares = bee_ShareIds.AsReadOnly();
	}

    [Handler]
	private void Handler_RequestRelatedFriends(RequestRelatedFriends msg)
	{
		this.relatedHeartsWaiting = true;
		this.CloudWelsaRaShares();
	}

    [Handler]
	private void Handler_Cloud_WelsaRaShares(Cloud.InviteWelsaraFriends.Response res)
	{
		// On a cloud failure the flow ends early with a plain RelatedFriendsResponsed, so
		// RespondHearts is false but the waiting flag still clears; the queues keep their entries.
		if (!res.hasNoError)
		{
			GameSystem.Dispatch(new RelatedFriendsResponsed());
			return;
		}

		// Copied before dispatch because UpdateWelsaRaShares clears the source list.
		List<string> sentIds = bee_ShareIds.ToList<string>();

		GameSystem.Dispatch(new WelsaRaController.RequestSendToGameFriends
		{
			FriendIds = sentIds,
			MessageType = MessageType.Share
		});

		// Records the send time for each copied id and clears the share queue; the flow then
		// continues with the ignore step for hearts.
		this.UpdateWelsaRaShares(sentIds, System.DateTime.UtcNow);
		this.CloudIgnoreFriends(NextType.Hearts);
    }

    [Handler("DelayedRequest")]
	private void Handler_SendHearts_Response(Cloud.SendHearts.Response res)
	{
		if (!res.hasNoError)
		{
			GameSystem.Dispatch(new RelatedFriendsResponsed());
			return;
		}

		// Every id the server reports back, whether in users, anonymous or not_exists, is given
		// the response timestamp as its heart sent time.
		List<string> list = new List<string>();
		list.AddRange(res.users);
		list.AddRange(res.anonymous);
		list.AddRange(res.not_exists);
		// The WelsaRa send reads sendHearts, so it must stay before UpdateSendHearts below, which
		// clears that list.
		if (LocaleConfig.IsTwLocale)
		{
			WelsaRaController.QueryGetLoggedInfoes query = new WelsaRaController.QueryGetLoggedInfoes();
			GameSystem.Dispatch(query);
			if (query.Success)
			{
				List<string> list2 = new List<string>(this.sendHearts.Count);
				for (int i = 0; i < this.sendHearts.Count; i++)
				{
					if (!this.sendHearts[i].WelsaRaId.IsNullOrEmpty())
					{
						list2.Add(this.sendHearts[i].WelsaRaId);
					}
				}

                if (list2.Count > 0)
				{
					GameSystem.Dispatch(new WelsaRaController.RequestSendToGameFriends
					{
						FriendIds = list2
					});
				}
			}
		}

		this.UpdateSendHearts(list, res.timestamp);
		GameSystem.Dispatch(new RelatedFriendsResponsed
		{
			RespondHearts = true
		});
	}

    [Handler(HandlerPriority.Early)]
	private void Handler_RelatedFriendsResponsed(RelatedFriendsResponsed msg)
	{
        this.relatedHeartsWaiting = false;
		// With only one flow requested the other flag is already false, so for example
		// RequestPermits alone completes as soon as PermitsResponsed arrives.
		if (this.IsCompleted())
		{
			// Scheduled through ReserveDispatch with zero delay rather than dispatched inline.
			GameSystem.ReserveDispatch(0f, new CompletedAll());
        }
    }

    [Handler]
	private void Handler_RequestPermits(RequestPermits msg)
	{
		this.permitsWaiting = true;
		// The permits flow starts at friend removal and skips the share and ignore steps, so
		// queued ignore ids stay queued.
		this.CloudRemoveFriends(NextType.Permits);
	}

    [Handler]
	private void Handler_RequestPermits_Response(Cloud.RequestPermits.Response res)
	{
		if (!res.hasNoError)
		{
			// On failure RequestSucceeded stays false and NotSendList stays null.
			GameSystem.Dispatch(new PermitsResponsed());
			return;
		}

		if (LocaleConfig.IsTwLocale)
		{
			WelsaRaController.QueryGetLoggedInfoes query = new WelsaRaController.QueryGetLoggedInfoes();
			GameSystem.Dispatch(query);
			if (query.Success)
			{
				List<string> list = new List<string>(this.sendHearts.Count);
				for (int i = 0; i < this.sendHearts.Count; i++)
				{
					if (!this.sendHearts[i].WelsaRaId.IsNullOrEmpty())
					{
						list.Add(this.sendHearts[i].WelsaRaId);
					}
				}

				if (list.Count > 0)
				{
					GameSystem.Dispatch(new WelsaRaController.RequestSendToGameFriends
					{
						FriendIds = list
					});
				}
			}
		}

		// UpdatePermits only empties the permit queue; unlike the other update steps it neither
		// writes the model nor requests a save.
		this.UpdatePermits();
		PermitsResponsed msg = new PermitsResponsed
		{
			RequestSucceeded = true,
			NotSendList = res.NotSendList
		};

		GameSystem.Dispatch(msg);
    }

    [Handler(HandlerPriority.Early)]
	private void Handler_PermitsResponsed(PermitsResponsed msg)
	{
        this.permitsWaiting = false;
		if (this.IsCompleted())
		{
			GameSystem.ReserveDispatch(0f, new CompletedAll());
        }
    }

    /// <summary>
    /// The string tag matches the ResponseMessageId set in CloudIgnoreFriends, so the same
    /// AddIgnoredFriends response type reaches only the handler of the flow that issued it.
    /// </summary>
    [Handler("Hearts", HandlerPriority.Late)]
	private void Handler_AddIgnoredFriends_Response_Hearts(Cloud.AddIgnoredFriends.Response res)
	{
		if (!res.hasNoError)
		{
			GameSystem.Dispatch(new RelatedFriendsResponsed());
			return;
		}

		this.UpdateIgnoreIds(res.IgnoredFriends);
		this.CloudRemoveFriends(NextType.Hearts);
    }

    [Handler("Permits", HandlerPriority.Late)]
	private void Handler_AddIgnoredFriends_Response_Permits(Cloud.AddIgnoredFriends.Response res)
	{
		if (!res.hasNoError)
		{
			GameSystem.Dispatch(new PermitsResponsed());
			return;
		}

		this.UpdateIgnoreIds(res.IgnoredFriends);
		this.CloudRemoveFriends(NextType.Permits);
    }

    /// <summary>
    /// Tagged from CloudRemoveFriends in the same way; the Hearts branch continues to heart sending
    /// and the Permits branch below to permit requests.
    /// </summary>
    [Handler("Hearts")]
	private void Handler_RemoveFriends_Response_Hearts(Cloud.RemoveFriends.Response res)
	{
		if (!res.hasNoError)
		{
			GameSystem.Dispatch(new RelatedFriendsResponsed());
			return;
		}

		this.UpdateRemoveIds(res.FriendList, res.RemovedFriendList);
		this.CloudSendHearts();
    }

    [Handler("Permits")]
	private void Handler_RemoveFriends_Response_Permits(Cloud.RemoveFriends.Response res)
	{
		if (!res.hasNoError)
		{
			GameSystem.Dispatch(new PermitsResponsed());
			return;
		}

		this.UpdateRemoveIds(res.FriendList, res.RemovedFriendList);
		this.CloudRequestPermits();
    }

	/// <summary>
	/// Both queues are processed by the hearts flow, while the permits flow processes only
	/// removeIds.
	/// </summary>
	public void AddFriend(string id)
	{
		// Facebook或Twitter好友加入忽略列表
		if (Model.UserInfo.IsFacebookFriend(id) || Model.UserInfo.IsTwitterFriend(id))
		{
			// AddIfNotExist保证不重复添加
			this.ignoreIds.AddIfNotExist(id);
		}
		else
		{
			// 加入删除列表
			this.removeIds.AddIfNotExist(id);
		}
    }

	/// <summary>
	/// Undoes a queued removal only; an id already in ignoreIds stays there, and ContainsFriend
	/// likewise checks removeIds alone.
	/// </summary>
	public void RemoveFriend(string id)
	{
		this.removeIds.Remove(id);
    }

	public bool ContainsFriend(string id)
	{
		return this.removeIds.Contains(id);
    }

    // !(rmids + inids)
	public List<Person> ExcludeWillBeRemoved(List<Person> source)
	{
		return (from x in source
		where !removeIds.Contains(x.Id) && !ignoreIds.Contains(x.Id)
		select x).ToList<Person>();
    }

	/// <summary>
	/// AddIfNotExist keeps each Person queued at most once until UpdateSendHearts clears the list.
	/// </summary>
	public void AddHearts(Person per)
	{
		this.sendHearts.AddIfNotExist(per);
	}

	public void AddPermits(Person per)
	{
		this.requestPermits.AddIfNotExist(per);
	}

	public void AddShares(string id)
	{
		this.bee_ShareIds.AddIfNotExist(id);
	}

	private void CloudWelsaRaShares()
	{
		// With nothing to share, the flow skips the cloud call and goes straight to the ignore
		// step.
		if (this.bee_ShareIds.Count == 0)
		{
			CloudIgnoreFriends(NextType.Hearts);
			return;
		}

		Cloud.Call call = Cloud.InviteWelsaraFriends.CallAsync(this.bee_ShareIds);
        call.Response.ResponseMessageId = "Hearts";
    }

	private void CloudIgnoreFriends(NextType next)
	{
		if (this.ignoreIds.Count == 0)
		{
			// An empty ignore queue passes straight to removal for the same flow.
			this.CloudRemoveFriends(next);
			return;
		}

		Cloud.Call call = Cloud.AddIgnoredFriends.CallAsync(this.ignoreIds);
		call.Response.ResponseMessageId = ((next == NextType.Hearts) ? "Hearts" : "Permits");
	}

	private void CloudRemoveFriends(NextType next)
	{
		if (this.removeIds.Count == 0)
		{
			if (next == NextType.Hearts)
			{
				this.CloudSendHearts();
			}
			else
			{
				this.CloudRequestPermits();
			}

			return;
		}

		Cloud.Call call = Cloud.RemoveFriends.CallAsync(this.removeIds);
		call.Response.ResponseMessageId = ((next == NextType.Hearts) ? "Hearts" : "Permits");
	}

	private void CloudSendHearts()
	{
		// 没有Hearts请求
		if (this.sendHearts.Count == 0)
		{
			// Reports RespondHearts true even though nothing was sent, so an empty queue still
			// ends the flow as a success.
			GameSystem.Dispatch(new RelatedFriendsResponsed
			{
				RespondHearts = true
			});
			return;
		}

		// 有Hearts请求
		List<string> list = new List<string>(this.sendHearts.Count);
		for (int i = 0; i < this.sendHearts.Count; i++)
		{
			// Persons with a null or empty Id are left out of the request but stay queued until
			// UpdateSendHearts clears the whole list.
			if (!this.sendHearts[i].Id.IsNullOrEmpty())
			{
				list.Add(this.sendHearts[i].Id);
			}
		}

		Cloud.Call call = Cloud.SendHearts.CallAsync(list);
		// The DelayedRequest tag routes the result to Handler_SendHearts_Response.
		call.Response.ResponseMessageId = "DelayedRequest";
	}

	private void CloudRequestPermits()
	{
		// 没有Permits请求
		if (this.requestPermits.Count == 0)
		{
			// An empty permit queue reports success with an empty NotSendList instead of the null
			// left by the failure path.
			GameSystem.Dispatch(new PermitsResponsed
			{
				RequestSucceeded = true,
				NotSendList = new List<string>()
			});
			return;
		}

		// 有Permits请求
		List<string> list = new List<string>(this.sendHearts.Count);
		for (int i = 0; i < this.requestPermits.Count; i++)
		{
			if (!this.requestPermits[i].Id.IsNullOrEmpty())
			{
				list.Add(this.requestPermits[i].Id);
			}
		}

		Cloud.RequestPermits.CallAsync(list, Model.ServerInfo.Limit - 1);
	}

    // 全部完成
	private bool IsCompleted()
	{
		return !this.permitsWaiting && !this.relatedHeartsWaiting;
    }

	private void UpdateIgnoreIds(List<object> ignoredFriends)
	{
		// The server's list replaces the local ignored ids wholesale; Cast<string> throws if any
		// entry is not a string.
		Model.UserInfo.MyMe.ignoredFriendIds = Enumerable.ToList<string>(ignoredFriends.Cast<string>());
		Model.UserInfo.RefreshActiveFriends(true);

		this.ignoreIds.Clear();
		GameSystem.Dispatch(new StorageController.RequestSave());
	}

	private void UpdateRemoveIds(List<object> removedFriends, List<object> removedByRelationship)
	{
		for (int i = 0; i < removedByRelationship.Count; i++)
		{
			// The as-cast skips non-string entries here, whereas the friend list below is cast
			// strictly.
			string text = removedByRelationship[i] as string;
			if (text != null)
			{
				// Relationship removals are dropped from the friends before the refresh so the
				// rebuilt active list excludes them.
				Model.UserInfo.Friends.Remove(text);
			}
		}

		// The first argument, which both handlers pass as res.FriendList, replaces friendIds
		// wholesale before the active friends are rebuilt.
		Model.UserInfo.MyMe.friendIds = Enumerable.ToList<string>(removedFriends.Cast<string>());
		Model.UserInfo.RefreshActiveFriends(true);

		this.removeIds.Clear();
		GameSystem.Dispatch(new StorageController.RequestSave());
	}

	private void UpdateSendHearts(List<string> ids, System.DateTime timestamp)
	{
		foreach (string ids_i in ids)
		{
			Model.UserInfo.MyMe.heartSentTimeById.AddOrUpdate(ids_i, timestamp);
		}

		// Clearing after the timestamps are recorded also empties RelatedHearts, since that view
		// wraps this list.
		this.sendHearts.Clear();
		GameSystem.Dispatch(new StorageController.RequestSave());
	}

	private void UpdateWelsaRaShares(List<string> ids, System.DateTime timestamp)
	{
		foreach (string id in ids)
		{
			Model.UserInfo.WelsaRaShareSentTimes.AddOrUpdate(id, timestamp);
		}

		this.bee_ShareIds.Clear();
		GameSystem.Dispatch(new StorageController.RequestSave());
	}

	private void UpdatePermits()
	{
		this.requestPermits.Clear();
	}
}

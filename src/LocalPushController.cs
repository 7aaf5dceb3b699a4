/*
 * Schedules local reminders for hearts and tickets from game messages and option changes, and
 * passes each one to the Android register created on registration. Each handler first checks the
 * matching option in the model. It then works out how long until the reminder is due and either
 * registers it with a localized message or unregisters it when nothing is left to wait for. The
 * config flag LocalPushTest replaces the computed time with a short fixed delay. OnRegistered must
 * run before Update or any handler, since it creates the register they all call.
 */
using UnityEngine;
using WaterToss;
using System;

public class LocalPushController : Melvezo.Module
{
    public enum PushType
    {
        Heart,
        Ticket
    }
	
    private ILocalPushRegister localPushRegister;
	
    [Melvezo.SceneInjection("Code", "LocalPush")]
    private Transform PushTransform;
	
    public override void OnRegistered()
    {
        base.OnRegistered();
        RegisterPushRegister();
    }
	
    public override void Update()
    {
        base.Update();
        localPushRegister.Update();
    }
	
    [Melvezo.Handler]
    public void Handler_GameInfo_HeartCreated(GameInfo.HeartChanged message)
    {
        if (!Model.OptionInfo.PushMessageHeart)
        {
            return ;
        }
        int heartCount = Model.GameInfo.Heart;
		// Five or more hearts counts as full, so any pending heart reminder is dropped.
		if (heartCount >= 5)
        {
			UnregisterPush(PushType.Heart);
			return ;
		}
		TimeSpan nextHeartTime = Model.GameInfo.TimeToNextHeart;
		if (nextHeartTime <= TimeSpan.Zero)
        {
			UnregisterPush(PushType.Heart);
			return ;
		}
		// Each heart missing beyond the next one adds 15 minutes. For example, 2 hearts with 4
		// minutes to the next leaves 3 missing, so the reminder is due in 4 + 2 × 15 = 34 minutes.
		int missingHeartCount = 5 - heartCount;
		if (missingHeartCount > 1)
        {
			TimeSpan timeSpan2 = TimeSpan.FromMinutes((double)(15 * (missingHeartCount - 1)));
			nextHeartTime = nextHeartTime.Add(timeSpan2);
		}
		// Test mode ignores the computed time; the ticket handler does the same with two minutes
		// instead of one.
		if (Melvezo.GameSystem.Config.GetBool("LocalPushTest"))
        {
			RegisterPush(PushType.Heart, DateTime.Now.AddMinutes(1.0));
            return ;
		}
		RegisterPush(PushType.Heart, DateTime.Now.Add(nextHeartTime));
	}

    [Melvezo.Handler]
    public void Handler_NeedTicketUIController_OpenNeedTicketUI(NeedTicketUIController.OpenNeedTicketUI message)
    {
        if (!Model.OptionInfo.PushMessageTicket)
        {
            return ;
        }
        int permitPrice = Model.ShopInfo.GetPermitPrice(message.stageno);
        int num2 = permitPrice;
        // A price of 0 returns without registering or unregistering anything.
        if (num2 == 0) 
        {
            return ;
        }
        TimeSpan totalCooltime = TimeSpan.Zero;
		// The ticket is ready again three cooltimes after current (the join time).
		for (int i = 0; i < 3; i++)
        {
			totalCooltime += message.tickettime;
		}
        DateTime dateTime = message.current.Add(totalCooltime);
        
		// Remaining wait, counted from message.dateget up to the ready time.
		TimeSpan timeSpan = dateTime.Subtract(message.dateget);
		// Each entry in permitpersons takes one cooltime off the wait. With a 10-minute cooltime, 25
		// minutes left and one entry, the reminder comes in 15 minutes.
		for (int i = 0; i < message.permitpersons.Count; i++)
        {
			timeSpan -= message.tickettime;
		}
		// Zero or less means the ticket is already due, so any pending reminder is dropped.
		if (timeSpan <= TimeSpan.Zero)
        {
			UnregisterPush(PushType.Ticket);
			return ;
		}
		if (Melvezo.GameSystem.Config.GetBool("LocalPushTest"))
        {
			RegisterPush(PushType.Ticket, DateTime.Now.AddMinutes(2.0));
            return ;
		}
		RegisterPush(PushType.Ticket, DateTime.Now.Add(timeSpan));
	} 
		
    [Melvezo.Handler]
    public void Handler_NeedTicketUIController_Permitted(NeedTicketUIController.Permitted message)
    {
        UnregisterPush(PushType.Ticket);
    }
	
    [Melvezo.Handler]
    public void Handler_OptionInfo_PushMessageHeart_Changed(OptionInfo.PushMessageHeartChanged message)
    {
        // Turning the option on schedules nothing here; the next HeartChanged message does that.
        if (!message.Enabled)
        {
            UnregisterPush(PushType.Heart);
            return ;
        }
	}
	
    [Melvezo.Handler]
    public void Handler_OptionInfo_PushMessageTicket_Changed(OptionInfo.PushMessageTicketChanged message)
    {
        // Turning the option on schedules nothing here; the next OpenNeedTicketUI message does
        // that.
        if (!message.Enabled)
        {
            UnregisterPush(PushType.Ticket);
            return ;
        }
	}
	
    public void RegisterPush(PushType pushType, DateTime time)
    {
		string message = string.Empty;
		// Every type other than Heart gets the ticket text.
		if (pushType == PushType.Heart)
        {
            message = Model.Localization.Format(1218023067u, new object[0]);
		}
        else
        {
            message = Model.Localization.Format(408418430u, new object[0]);
		}
		localPushRegister.RegisterPush(pushType, message, time);
	}
	
    public void UnregisterPush(PushType pushType)
    {
        localPushRegister.UnregisterPush(pushType);
    }
	
    private void RegisterPushRegister()
    {
		// The Android register is used on every platform, and Init hands it the injected LocalPush
		// transform.
		localPushRegister = new AndroidLocalPushRegister();
		
		localPushRegister.Init(PushTransform);
	}
}

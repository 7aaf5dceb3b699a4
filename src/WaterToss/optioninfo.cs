/*
 * Stores the player's settings and persists them under a "SettingInfo" JSON object. The Bgm, push
 * message and costume setters dispatch a change message only when the value actually changes.
 * Vibrate is forced off on devices without vibration support. Initialize and Deserialize write
 * some values straight to their fields, which skips those messages, and send others through
 * properties, which can dispatch them.
 */
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;

namespace WaterToss
{
	public class OptionInfo
	{
		public class BGMChanged : MessageBase
		{
		}

		public class CostumeSelectionChanged : MessageBase
		{
		}

		/// <summary>
		/// Carries the new value so listeners can update push registration without reading
		/// OptionInfo back.
		/// </summary>
		public class PushMessageHeartChanged : MessageBase
		{
			public bool Enabled;
		}

		public class PushMessageTicketChanged : MessageBase
		{
			public bool Enabled;
		}

		private int selectedCostumeId;

		private bool bgm = true;

		public bool Effect = true;

		private bool vibrate = true;

		private bool pushMessageHeart = true;

		private bool pushMessageTicket = true;

		public bool Bgm
		{
			get
			{
				return this.bgm;
			}
			set
			{
				if (this.bgm != value)
				{
					this.bgm = value;
					GameSystem.Dispatch(new OptionInfo.BGMChanged(), null, null);
				}
			}
		}

		public bool Vibrate
		{
			get
			{
				return this.vibrate;
			}
			set
			{
				// An unsupported device can never store true, whichever value the caller passes.
				if (!SystemInfo.supportsVibration)
				{
					value = false;
				}
				if (this.vibrate != value)
				{
					this.vibrate = value;
				}
			}
		}

		public bool PushMessageHeart
		{
			get
			{
				return this.pushMessageHeart;
			}
			set
			{
				if (this.pushMessageHeart != value)
				{
					this.pushMessageHeart = value;
					GameSystem.Dispatch(new OptionInfo.PushMessageHeartChanged
					{
						Enabled = value
					}, null, null);
				}
			}
		}

		public bool PushMessageTicket
		{
			get
			{
				return this.pushMessageTicket;
			}
			set
			{
				if (this.pushMessageTicket != value)
				{
					this.pushMessageTicket = value;
					GameSystem.Dispatch(new OptionInfo.PushMessageTicketChanged
					{
						Enabled = value
					}, null, null);
				}
			}
		}

		public int SelectedCostumeId
		{
			get
			{
				return this.selectedCostumeId;
			}
			set
			{
				if (this.selectedCostumeId != value)
				{
					this.selectedCostumeId = value;
					GameSystem.Dispatch(new OptionInfo.CostumeSelectionChanged(), null, null);
				}
			}
		}

		public void Initialize()
		{
			// Set on the field, so Initialize dispatches no BGMChanged.
			this.bgm = true;
			this.Effect = true;
			// These go through the setters, so a change message is sent only if the value was
			// false before.
			this.PushMessageHeart = true;
			this.PushMessageTicket = true;
			if (SystemInfo.supportsVibration)
			{
				this.Vibrate = true;
			}
			else
			{
				this.Vibrate = false;
			}
		}

		public void Deserialize(JsonTextReader reader)
		{
			this.DeserializeSettingInfo(reader);
		}

		public void Serialize(JsonTextWriter writer)
		{
			this.SerializSettingInfo(writer);
		}

		private void DeserializeSettingInfo(JsonTextReader reader)
		{
			if (reader.FindProperty("SettingInfo", true))
			{
				bool flag = false;
				reader.FindObject<bool>("BGM", out flag);
				// Written to the field, so loading saved settings dispatches no BGMChanged.
				this.bgm = flag;
				flag = false;
				reader.FindObject<bool>("Effect", out flag);
				this.Effect = flag;
				flag = false;
				reader.FindObject<bool>("Vibrate", out flag);
				// Routed through the property, so a saved true is still dropped on a device
				// without vibration.
				this.Vibrate = flag;
				flag = false;
				reader.FindObject<bool>("PushMessageHeart", out flag);
				// The setter dispatches PushMessageHeartChanged if the loaded value differs from
				// the current one.
				this.PushMessageHeart = flag;
				flag = false;
				reader.FindObject<bool>("PushMessageTicket", out flag);
				this.PushMessageTicket = flag;
				// Reads into the field, bypassing the setter and its CostumeSelectionChanged
				// message.
				reader.FindObject("SelectedCostumeId", out this.selectedCostumeId);
			}
		}

		private void SerializSettingInfo(JsonTextWriter writer)
		{
			writer.WriteStartObject("SettingInfo");
			writer.WriteKeyValue<bool>("BGM", this.Bgm);
			writer.WriteKeyValue<bool>("Effect", this.Effect);
			writer.WriteKeyValue<bool>("Vibrate", this.Vibrate);
			writer.WriteKeyValue<bool>("PushMessageHeart", this.PushMessageHeart);
			writer.WriteKeyValue<bool>("PushMessageTicket", this.PushMessageTicket);
			writer.WriteKeyValue<int>("SelectedCostumeId", this.SelectedCostumeId);
			writer.WriteEndObject();
		}
	}
}

/*
 * SIM enumerations for lock states, locking facilities, message storage, number plans, phonebook
 * storage and record types.
 */
using System;

namespace OpenNETCF.Phone.Sim
{
	/// <summary>
	/// Values follow declaration order, from Unknown 0 to CorporatePUK 16, so inserting a member
	/// shifts every later value.
	/// </summary>
	public enum LockedState
	{
		Unknown,
		Ready,
		SimPIN,
		SimPUK,
		PhoneSimPIN,
		PhoneFirstSimPIN,
		PhoneFirstSimPUK,
		SimPIN2,
		SimPUK2,
		NetworkPIN,
		NetworkPUK,
		NetworkSubsetPIN,
		NetworkSubsetPUK,
		ServiceProviderPIN,
		ServiceProviderPUK,
		CorporatePIN,
		CorporatePUK
	}

	/// <summary>
	/// Each facility is its own bit, but without the Flags attribute a combined value prints as a
	/// number.
	/// </summary>
	public enum LockingFacility
	{
		Control = 0x00000001,
		PhoneToSim = 0x00000002,
		PhoneToFirstSim = 0x00000004,
		Sim = 0x00000008,
		SimPin2 = 0x00000010,
		SimFixedDialing = 0x00000020,
		NetworkPersonalization = 0x00000040,
		NetworkSubsetPersonalization = 0x00000080,
		ServiceProviderPersonalization = 0x00000100,
		CorporatePersonalization = 0x00000200
	}

    /// <summary>
    /// Marked Flags, so Broadcast | Sim is 3.
    /// </summary>
    [Flags()]
	public enum MessageStorageType
	{
		Broadcast = 1,
		Sim = 2
	}

	public enum NumberPlan
	{
		Unknown = 0,
		Telephone = 1,
		Data = 2,
		Telex = 3,
		National = 4,
		Private = 5,
		Ermes = 6
	}

	/// <summary>
	/// Powers of two like LockingFacility, also without the Flags attribute.
	/// </summary>
	public enum PhonebookStorage
	{
		Emergency = 0x00000001,
		FixedDialing = 0x00000002,
		LastDialing = 0x00000004,
		OwnNumbers = 0x00000008,
		SIM = 0x00000010
	}

	public enum RecordType
	{
		Unknown = 0,
		Transparent = 1,
		Cyclic = 2,
		Linear = 3,
		Master = 4,
		Dedicated = 5
	}
}

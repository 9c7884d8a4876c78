using System;

namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// Хранимый в оффлайн-хранилище объект
	/// </summary>
	public interface IStorageItem
	{
		/// <summary>
		/// The key that links a stored item to its order. The lower-case name is part of the
		/// contract.
		/// </summary>
		Guid orderId { get; set; }
	}
}

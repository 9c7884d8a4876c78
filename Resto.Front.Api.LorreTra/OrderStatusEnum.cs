namespace Resto.Front.Api.LorreTra
{	
	/// <summary>
	/// Numeric values may be persisted or compared, so keep the existing numbers when adding
	/// states.
	/// </summary>
	public enum OrderStatusEnum
	{		
		/// <summary>
		/// Новый (STATUS_NEW)
		/// </summary>
		NEW = 0,
		
		/// <summary>
		/// Оплачен (STATUS_PAID)
		/// </summary>
		PAID = 1,
		
		/// <summary>
		/// Отменен (STATUS_CANCELED)
		/// </summary>
		CANCELED = 2,
		
		/// <summary>
		/// Ожидается перезвон из банка
		/// </summary>
		WAITING = 3
	}
}

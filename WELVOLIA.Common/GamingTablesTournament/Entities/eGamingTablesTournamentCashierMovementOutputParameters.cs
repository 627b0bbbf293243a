/*
 * Carries the results of a cashier movement: an operation id, an error message and vouchers.
 * VoucherList builds an empty ArrayList whenever its field is null, so reading it never yields
 * null, even after null is assigned.
 */
using System;
using System.Collections;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentCashierMovementOutputParameters
    {
        public Int64 OperationId { get; set;}
        public String ErrorMessage { get; set; }

        private ArrayList m_voucher_list;
        public ArrayList VoucherList
        {
            get
            {
                if (m_voucher_list == null)
                {
                    m_voucher_list = new System.Collections.ArrayList();
                }
                return m_voucher_list;
            }

            set
            {
                m_voucher_list = value;
            }
        }
    }
}

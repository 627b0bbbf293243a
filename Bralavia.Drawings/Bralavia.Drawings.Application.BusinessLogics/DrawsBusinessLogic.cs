/*
 * Reads a draw's rows from DRAWING_FLAGS, decides whether an account passes a draw's flag rules,
 * and exchanges an account's points for draw tickets through WELVOLIA.Common. The flag rows are
 * read with SQL on the caller's transaction and turned into DrawingFlagsDto by the mapper. The
 * flag check gets the account's active flags through a delegate in the request and leaves the rule
 * itself to DrawingFlagsFilter. ReadDrawingFlags and GenerateTicketsByPoints catch exceptions, log
 * the message and return a failed ResponseDto.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Mappers;
using Bralavia.Drawings.Application.BusinessLayer.Mappers.Interfaces;
using Bralavia.Drawings.Application.BusinessLayer.Metadata;
using Bralavia.Drawings.Application.BusinessLayer.Models;
using Bralavia.Drawings.Application.BusinessLayer.Utils;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Drawings.Application.Data.Dtos;
using Bralavia.Drawings.Application.Extensors;
using Bralavia.Drawings.Application.Records;
using Bralavia.Logger;
using GetTicketCodes = Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes;

namespace Bralavia.Drawings.Application.BusinessLogics
{
  // DrawsBusinessLogic: the draw engine's work that the cashier code asks for: the flags of a draw, the
  // account flag filter of a draw and the exchange of points for draw tickets.
  public class DrawsBusinessLogic
  {
    private readonly ILogger m_logger;
    /// <summary>
    /// Created in the constructor rather than passed in, so every instance maps rows with
    /// DrawingFlagsMapper.
    /// </summary>
    private readonly IDrawingFlagsMapper m_flags_mapper;

    /// <summary>
    /// Logger isn't null-checked; a null logger only shows up as a NullReferenceException on a
    /// logging path.
    /// </summary>
    public DrawsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
      m_flags_mapper = new DrawingFlagsMapper();
    } // DrawsBusinessLogic

    //------------------------------------------------------------------------------
    // PURPOSE: Reads the flags of a draw (DRAWING_FLAGS), all of them or those of one purpose type.
    //
    public ResponseDto<IList<DrawingFlagsDto>> ReadDrawingFlags(long DrawingId, int? PurposeType, SqlTransaction SqlTrx)
    {
      // A null PurposeType reads every row of the draw; a value such as 0 (filter) reads only that
      // purpose.
      return ReadDrawingFlags(new DrawingFlagsQuery { DrawingId = DrawingId, PurposeType = PurposeType }, SqlTrx);
    } // ReadDrawingFlags

    /// <summary>
    /// Query is read before the try, so a null Query throws to the caller instead of returning a
    /// failed response.
    /// </summary>
    public ResponseDto<IList<DrawingFlagsDto>> ReadDrawingFlags(DrawingFlagsQuery Query, SqlTransaction SqlTrx)
    {
      ResponseDto<IList<DrawingFlagsDto>> _response;
      List<DrawingFlagsDto> _flags;
      StringBuilder _sb;

      _response = new ResponseDto<IList<DrawingFlagsDto>>();
      _flags = new List<DrawingFlagsDto>();

      _sb = new StringBuilder();
      // The mapper reads each of these columns by name, so removing one here makes the reader's
      // indexer throw for every row.
      _sb.AppendLine("  SELECT  " + DrawingFlagsColumns.FlagId);
      _sb.AppendLine("        , " + DrawingFlagsColumns.FlagCount);
      _sb.AppendLine("        , " + DrawingFlagsColumns.FlagCountExcluded);
      _sb.AppendLine("        , " + DrawingFlagsColumns.FlagCountSpend);
      _sb.AppendLine("        , " + DrawingFlagsColumns.FlagCountAssign);
      _sb.AppendLine("        , " + DrawingFlagsColumns.FlagPurposeType);
      _sb.AppendLine("    FROM  " + DrawingTables.DrawingFlags);
      _sb.AppendLine("   WHERE  DF_DRAWING_ID = @pDrawingId     ");
      // The SQL condition and its parameter are added under the same HasValue test; if one were
      // added without the other, the command would fail when it runs.
      if (Query.PurposeType.HasValue)
      {
        _sb.AppendLine("     AND  " + DrawingFlagsColumns.FlagPurposeType + " = @pPurposeType ");
      }
      _sb.AppendLine("ORDER BY  " + DrawingFlagsColumns.FlagId);

      try
      {
        // A null SqlTrx throws here inside the try, so it comes back as a failed response.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pDrawingId", SqlDbType.BigInt).Value = Query.DrawingId;
          if (Query.PurposeType.HasValue)
          {
            _cmd.Parameters.Add("@pPurposeType", SqlDbType.Int).Value = Query.PurposeType.Value;
          }

          // The reader is disposed before the method returns, so the connection is free for the
          // next command on the same transaction.
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _flags.Add(m_flags_mapper.Map(_reader));
            }
          }
        }

        // A draw with no rows gives Ok with an empty list, not a failure.
        return _response.Ok(_flags);
      }
      catch (Exception _ex)
      {
        WriteError("ReadDrawingFlags", _ex);

        // Rows read before the error are dropped; only the message is returned.
        return _response.Fail(_ex.Message);
      }
    } // ReadDrawingFlags

    //------------------------------------------------------------------------------
    // PURPOSE: True when the account passes the required and excluded flags of the request; the
    //          account's active flags come from the request's PromotionGetActiveFlags. A failed read
    //          counts as not allowed.
    //
    public bool CheckAccountFlagsDrawingFilter(CheckAccountFlagsDrawingFilterRequestDto Request, IDbTransaction SqlTrx)
    {
      ResponseDto<IList<AccountFlagsDto>> _account_flags;

      // The whole list is handed on at the end, exclusion rows included, so an empty list means no
      // rules and the account passes without its flags being read.
      if (Request.Required == null || Request.Required.Count == 0)
      {
        return true;
      }

      // The delegate is called outside any try, so an exception it throws reaches the caller.
      _account_flags = Request.PromotionGetActiveFlags(Request.AccountId, SqlTrx);
      if (_account_flags == null || !_account_flags.Success)
      {
        // Only the account id is logged; the failed response's own message isn't written.
        m_logger.WriteLine("DrawsBusinessLogic.CheckAccountFlagsDrawingFilter: error reading the flags of account " + Request.AccountId + ".");

        return false;
      }

      // IsAccountAllowed keeps only filter rows and splits them into required and excluded.
      // Example: the draw needs flag 7 twice and the account holds it once; with FlagRequireType
      // false the check fails at once, with true the loop finds no met requirement and also ends
      // false.
      return DrawingFlagsFilter.IsAccountAllowed(Request.Required, _account_flags.DataOut, Request.FlagRequireType);
    } // CheckAccountFlagsDrawingFilter

    //------------------------------------------------------------------------------
    // PURPOSE: Exchanges an account's points for tickets of a draw (or all its draws with DrawId 0):
    //          tickets and spent points are written through SqlTrx, the account is read through
    //          ReadTrx. The answer fails only when the account can't be read or the database fails;
    //          otherwise DataOut.GetTicketCodes tells the result.
    //
    public ResponseDto<GenerateTicketsByPointsResponseDto> GenerateTicketsByPoints(GenerateTicketsByPointsRequestDto Request, SqlTransaction SqlTrx, SqlTransaction ReadTrx)
    {
      ResponseDto<GenerateTicketsByPointsResponseDto> _response;
      WELVOLIA.Common.CardData _card;
      WELVOLIA.Common.DrawNumberList _numbers;
      WELVOLIA.Common.Points _spent_points;
      List<WELVOLIA.Common.DrawTicket> _tickets;
      GetTicketCodes _code;
      GenerateTicketsByPointsResponseDto _data;

      _response = new ResponseDto<GenerateTicketsByPointsResponseDto>();

      try
      {
        _card = new WELVOLIA.Common.CardData();
        // The account is read through ReadTrx, apart from SqlTrx; a null Request.Card throws
        // inside the try and becomes a failed response.
        if (!WELVOLIA.Common.CardData.DB_CardGetAllData(Request.Card.AccountId, _card, false, ReadTrx))
        {
          return _response.Fail("Account " + Request.Card.AccountId + " not found.");
        }

        _code = WELVOLIA.Common.Draws.GenerateTicketsByPoints(Request.OperationId, _card, Request.PointsToSpent, Request.DrawId, Request.OnlyCheck, Request.AddPlaySession,
                                                              SqlTrx, out _numbers, out _spent_points, out _tickets);
        // Only DB_ERROR fails the response; every other code comes back inside an Ok response with
        // the lists built from the out values.
        if (_code == GetTicketCodes.DB_ERROR)
        {
          return _response.Fail("GenerateTicketsByPoints: database error.");
        }

        _data = new GenerateTicketsByPointsResponseDto();
        _data.GetTicketCodes = _code;
        _data.SpentPoints = _spent_points;
        _data.AwardedNumbersPerDraw = new List<DrawNumbersDto>();
        _data.TicketList = new List<DrawTicketDto>();

        // _numbers and _tickets are iterated without a null check; a null out value throws inside
        // the try and becomes a failed response.
        foreach (WELVOLIA.Common.DrawNumbers _draw_numbers in _numbers)
        {
          // Only PendingNumbers is kept from each draw's numbers.
          _data.AwardedNumbersPerDraw.Add(new DrawNumbersDto { PendingNumbers = _draw_numbers.PendingNumbers });
        }

        foreach (WELVOLIA.Common.DrawTicket _ticket in _tickets)
        {
          _data.TicketList.Add(Map(_ticket));
        }

        return _response.Ok(_data);
      }
      catch (Exception _ex)
      {
        WriteError("GenerateTicketsByPoints", _ex);

        return _response.Fail(_ex.Message);
      }
    } // GenerateTicketsByPoints

    /// <summary>
    /// Unlike the implicit conversion in DrawTicketDto, this copies every field, including header,
    /// footer, details and voucher, and has no null check.
    /// </summary>
    private static DrawTicketDto Map(WELVOLIA.Common.DrawTicket Ticket)
    {
      return new DrawTicketDto
      {
        AccountId = Ticket.AccountId,
        TrackData = Ticket.TrackData,
        HolderName = Ticket.HolderName,
        TicketNumber = Ticket.TicketNumber,
        FirstDrawNum = Ticket.FirstDrawNum,
        LastDrawNum = Ticket.LastDrawNum,
        MaxNumber = Ticket.MaxNumber,
        HasBingoFormat = Ticket.HasBingoFormat,
        Header = Ticket.Header,
        Footer = Ticket.Footer,
        Detail1 = Ticket.Detail1,
        Detail2 = Ticket.Detail2,
        Detail3 = Ticket.Detail3,
        TypeDocument = Ticket.TypeDocument,
        FirstDocument = Ticket.FirstDocument,
        Voucher = Ticket.Voucher as Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw
      };
    } // Map

    private void WriteError(string Method, Exception Ex)
    {
      // Only the exception message is logged, not its type or stack trace.
      m_logger.WriteLine("DrawsBusinessLogic." + Method + ": " + Ex.Message);
    } // WriteError
  } // DrawsBusinessLogic
}

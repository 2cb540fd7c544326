/*
 * Enumerates the chart kinds and WordArt text shapes the imaging code offers.
 */
namespace WelnoTix.MailClient.IxneVio.Imaging;

public enum ChartKind { Column, Bar, Line, Pie }

public enum WordArtShape { Straight, ArchUp, ArchDown }

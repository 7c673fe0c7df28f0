/*
 * Job states numbered 0 to 6 by order; moving a member changes its number.
 */
namespace Cyredex.Domain.Enums;

public enum VideoStatus
{
    Pending,
    Processing,
    Completed,
    Failed,
    Cancelled,
    AwaitingApproval,
    Queued
}

/*
 * A running total of a user's reading and listening minutes and completed audio chapters, with its
 * own Id and update time.
 */
using System;

namespace GarreLor.Domain.Entities;

public class UserReadingActivity
{
    public int Id { get; set; }
    public string UserId { get; set; }
    public int ReadMinutes { get; set; }
    public int ListenMinutes { get; set; }
    public int AudioChaptersCompleted { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/*
 * Outcome of a migration: done now, done earlier, not applicable, or inconsistent.
 */
namespace OnboardMemoryManager.Models
{
    public enum ArtanisMigrationResult
    {
        Migrated,
        AlreadyMigrated,
        NotApplicable,
        Inconsistent
    }
}
